/*
 * Plays a looping menu or gameplay clip on one AudioSource and remembers which of the two was last
 * requested, so turning music back on resumes the right clip. Turning music off stops playback,
 * and play requests made while it is off only record the context.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    [SerializeField]
    private bool musicEnabled = true;

    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip menuMusic;

    [SerializeField]
    private AudioClip gameplayMusic;

    /// <summary>
    /// Stays None until the first play request; turning music on while it is None starts nothing.
    /// </summary>
    private MusicContext currentMusicContext;

    private void Awake()
    {
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();

        if (audioSource == null)
        {
            Debug.LogWarning("MusicManager precisa de um AudioSource no mesmo GameObject ou configurado no Inspector.", this);
        }
    }

    public void PlayMenuMusic()
    {
        // Recorded before the enabled check, so a later SetMusicEnabled(true) picks the clip asked
        // for while muted.
        currentMusicContext = MusicContext.Menu;

        if (!musicEnabled)
            return;

        PlayClipIfNeeded(menuMusic, "menuMusic");
    }

    public void PlayGameplayMusic()
    {
        currentMusicContext = MusicContext.Gameplay;

        if (!musicEnabled)
            return;

        PlayClipIfNeeded(gameplayMusic, "gameplayMusic");
    }

    public void SetMusicEnabled(bool enabled)
    {
        musicEnabled = enabled;

        if (!musicEnabled)
        {
            if (audioSource != null && audioSource.isPlaying)
                audioSource.Stop();

            return;
        }

        switch (currentMusicContext)
        {
            case MusicContext.Menu:
                PlayMenuMusic();
                break;

            case MusicContext.Gameplay:
                PlayGameplayMusic();
                break;
        }
    }

    public void ToggleMusic()
    {
        SetMusicEnabled(!musicEnabled);
    }

    public bool IsMusicEnabled()
    {
        return musicEnabled;
    }

    private void PlayClipIfNeeded(AudioClip clipToPlay, string clipFieldName)
    {
        if (audioSource == null)
        {
            Debug.LogWarning("MusicManager nao conseguiu tocar musica porque o AudioSource esta ausente.", this);
            return;
        }

        if (clipToPlay == null)
        {
            Debug.LogWarning($"MusicManager nao encontrou a musica configurada em {clipFieldName}.", this);
            return;
        }

        // Does not restart when the same clip is already playing, so repeated calls do not rewind
        // the track.
        if (audioSource.clip == clipToPlay && audioSource.isPlaying)
            return;

        audioSource.clip = clipToPlay;
        audioSource.loop = true;
        audioSource.Play();
    }

    private enum MusicContext
    {
        None,
        Menu,
        Gameplay
    }
}
