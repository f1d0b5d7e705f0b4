/*
 * Stores the sound mute flag in PlayerPrefs, and a button image shows whether sound is muted.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundMute : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance and other scripts read one shared flag.
    /// </summary>
    public static bool muted;

    public Image buttonImage;
    public Sprite mutedSprite;
    public Sprite unMutedSprite;

    private void OnEnable()
    {
        if(PlayerPrefs.HasKey(PlayerPrefsConstants.SOUNDS_MUTED))
        {
            // Any stored value other than 0 counts as muted.
            muted = (PlayerPrefs.GetInt(PlayerPrefsConstants.SOUNDS_MUTED) == 0) ? false : true;
        }
        else
        {
            // With no stored key, 0 is saved and the current static value is kept.
            PlayerPrefs.SetInt(PlayerPrefsConstants.SOUNDS_MUTED,0);
        }
        Debug.LogWarning("MUTED " + muted);
        buttonImage.sprite = (muted) ? mutedSprite : unMutedSprite;
    }
    public void MuteSoundClick()
    {
        muted = !muted;
        // Saves 1 for muted and 0 for unmuted, matching how OnEnable reads it.
        PlayerPrefs.SetInt(PlayerPrefsConstants.SOUNDS_MUTED, (muted) ? 1 : 0);
        buttonImage.sprite = (muted) ? mutedSprite : unMutedSprite;
    }
}
