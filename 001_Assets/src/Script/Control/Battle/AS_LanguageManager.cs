// Texts keyed by their English wording (log and error messages): a key without a translation is its own text.
public class AS_LanguageManager
{
	private static AS_LanguageManager instance = null;
	public static AS_LanguageManager Instance
	{
		get
		{
			if (instance == null)
				instance = new AS_LanguageManager();
			return instance;
		}
	}

	public string GetText(string key)
	{
		return key;
	}
}
