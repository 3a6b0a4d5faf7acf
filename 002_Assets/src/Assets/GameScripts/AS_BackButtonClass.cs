/*
 * Turns the Escape key, which Unity reports for the Android back button, into a one-shot "back"
 * signal for the screen that polls it. It never fires on iPhone. Unless the caller passes
 * SelfOnly, it stays silent while any of a fixed set of overlay dialogs exists, so the back press
 * is left to that overlay. The IsBackButtonDown latch makes sure only the first call in a press
 * frame on this component returns true.
 */
using UnityEngine;

public class AS_BackButtonClass : MonoBehaviour
{
    /// <summary>
    /// Latch that is set when a press is reported and cleared on any later call in a frame where
    /// Escape was not pressed down.
    /// </summary>
    bool IsBackButtonDown = false;
    /// <summary>
    /// GetKeyDown stays true for the whole press frame, so without the latch a second call in that
    /// frame would also return true.
    /// </summary>
    public bool IsBackButtonClick(bool SelfOnly = false)
    {
        // Checked before the key, so on iPhone the latch is never touched.
        if( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            return false;
        }
        if( Input.GetKeyDown( KeyCode.Escape ) )
        {
            // With SelfOnly true, the overlay-dialog checks are skipped, but the
            // connecting-message check below still applies.
            if (SelfOnly == false)
            {
                if (AS_CharStatusClass.instance != null)
                {
                    return false;
                }
                if (AS_MailDialogClass.instance != null)
                {
                    return false;
                }
                if (AS_PresentDialogClass.instance != null)
                {
                    return false;
                }
                if (AS_NoticeMainClass.instance != null)
                {
                    return false;
                }
                // Only this dialog is checked for being enabled as well; every other overlay
                // blocks just by existing.
                if (AS_MessageDialogClass.instance != null && AS_MessageDialogClass.instance.IsEnable())
                {
                    return false;
                }
                if (AS_MessageDialog2Class.instance != null)
                {
                    return false;
                }
                if (AS_LoginBonusClass.instance != null)
                {
                    return false;
                }
                if (AS_WelcomeBackBonusClass.instance != null)
                {
                    return false;
                }
                if (AS_EvolveInfoClass.Instance != null)
                {
                    return false;
                }
                if (AS_AchievementResultClass.instance != null)
                {
                    return false;
                }
                if (AS_CharSellDialogClass.instance != null)
                {
                    return false;
                }
                if (AS_TicTacToaClass.instance != null)
                {
                    return false;
                }
                if (MS_WeaponInfoClass.instance != null)
                {
                    return false;
                }
                if (MS_DramaClass.instance != null)
                {
                    return false;
                }
            }

            // A press made while a connection is in progress is swallowed, and the latch stays
            // clear.
            if (AS_ConnectingMsgClass.instance != null && AS_ConnectingMsgClass.instance.IsConnection())
            {
                return false;
            }
            if (IsBackButtonDown == false)
            {
                IsBackButtonDown = true;
                return true;
            }
        }
        else
        {
            // Reached on every call without a fresh press, re-arming the latch for the next press.
            IsBackButtonDown = false;
        }
        return false;
    }
}
