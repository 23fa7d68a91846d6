using System.Collections.Generic;
using UnityEngine;

public class AudioManager
{
    public static AudioManager Instance { get; } = new AudioManager();

    public AudioSource Audio { get; } = new GameObject(nameof(AudioManager)).AddComponent<AudioSource>();

    public Dictionary<string, AudioClip> MusicDic { get; } = new Dictionary<string, AudioClip>();
}
