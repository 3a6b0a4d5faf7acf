// Told when the player locks or unlocks a character (its UID) in its status screen.
public delegate void AS_LockCharCallback(int UID);
