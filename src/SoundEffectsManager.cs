/*
 * Plays one-shot sound effects for correct and wrong answers, camera switches and opening the
 * computer, all through one AudioSource. A single enabled flag gates every effect. When the source
 * or a clip is missing, it logs a warning instead of playing.
 */
using UnityEngine;

public class SoundEffectsManager : MonoBehaviour
{
    [SerializeField] private bool soundEnabled = true;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip correctClip;
    [SerializeField] private AudioClip wrongClip;
    [SerializeField] private AudioClip cameraSwitchClip;
    [SerializeField] private AudioClip openComputerClip;

    /// <summary>
    /// If no source is set in the Inspector, Awake falls back to one on the same GameObject.
    /// </summary>
    private void Awake()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        if (audioSource == null)
        {
            Debug.LogWarning("SoundEffectsManager precisa de um AudioSource no mesmo GameObject ou configurado no Inspector.", this);
        }
    }

    public void PlayCorrect()
    {
        PlayClip(correctClip, "correctClip");
    }

    public void PlayWrong()
    {
        PlayClip(wrongClip, "wrongClip");
    }

    public void PlayCameraSwitch()
    {
        PlayClip(cameraSwitchClip, "cameraSwitchClip");
    }

    public void PlayOpenComputer()
    {
        PlayClip(openComputerClip, "openComputerClip");
    }

    public void ToggleSound()
    {
        soundEnabled = !soundEnabled;
    }

    public void SetSoundEnabled(bool enabled)
    {
        soundEnabled = enabled;
    }

    public bool IsSoundEnabled()
    {
        return soundEnabled;
    }

    /// <summary>
    /// Checks run in order: muted, no source, no clip. When muted, missing clips are not reported.
    /// </summary>
    private void PlayClip(AudioClip clipToPlay, string clipFieldName)
    {
        if (!soundEnabled)
        {
            return;
        }

        if (audioSource == null)
        {
            Debug.LogWarning("SoundEffectsManager nao conseguiu tocar um efeito porque o AudioSource esta ausente.", this);
            return;
        }

        if (clipToPlay == null)
        {
            Debug.LogWarning($"SoundEffectsManager nao encontrou o AudioClip configurado em {clipFieldName}.", this);
            return;
        }

        // PlayOneShot lets overlapping effects play together without cutting each other off.
        audioSource.PlayOneShot(clipToPlay);
    }
}
