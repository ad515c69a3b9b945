using UnityEngine;

/// <summary>
/// Background music and effect sounds, at the volumes of SettingManager.setting (0-100).
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    public enum EFFECT_SOUND
    {
        BtnSound,
        MoveSound,
        NextSound,
        MissSound,
        HitSound,
    }

    public enum BGM_SOUND
    {
        OPENING,
        COMMANDPOSTBGM,
    }

    public AudioSource BGM_Sound;
    [SerializeField] private AudioSource effectSound;

    [Header("Clips in enum order")]
    [SerializeField] private AudioClip[] effectClips;
    [SerializeField] private AudioClip[] bgmClips;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        if (BGM_Sound == null)
        {
            BGM_Sound = gameObject.AddComponent<AudioSource>();
        }
        if (effectSound == null)
        {
            effectSound = gameObject.AddComponent<AudioSource>();
        }
        BGM_Sound.playOnAwake = false;
        effectSound.playOnAwake = false;
        effectSound.loop = false;
    }

    private void Start()
    {
        SetVolume();
    }

    public void Play_EffectSound(EFFECT_SOUND sound)
    {
        AudioClip clip = GetClip(effectClips, (int)sound);
        if (clip == null)
            return;

        effectSound.PlayOneShot(clip);
    }

    public void Play_BGMSound(BGM_SOUND bgm, bool loop = true)
    {
        AudioClip clip = GetClip(bgmClips, (int)bgm);

        // The music may have been faded out before the scene change (BootPage).
        BGM_Sound.volume = ToVolume(SettingManager.setting.bgmVolume);
        BGM_Sound.loop = loop;

        if (clip != null && BGM_Sound.clip == clip && BGM_Sound.isPlaying)
            return;

        BGM_Sound.Stop();
        BGM_Sound.clip = clip;

        if (clip == null)
        {
            Debug.Log($"[SoundManager] No clip for {bgm}");
            return;
        }

        BGM_Sound.Play();
    }

    public void SetVolume()
    {
        effectSound.volume = ToVolume(SettingManager.setting.effectVolume);
        BGM_Sound.volume = ToVolume(SettingManager.setting.bgmVolume);
    }

    private static float ToVolume(int value)
    {
        return Mathf.Clamp01(value / 100f);
    }

    private static AudioClip GetClip(AudioClip[] clips, int index)
    {
        if (clips == null || index < 0 || index >= clips.Length)
            return null;

        return clips[index];
    }
}
