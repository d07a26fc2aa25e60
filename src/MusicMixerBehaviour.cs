/*
 * Picks a random clip from audioResources, any index from 0 to Length - 1, before the base
 * InitMusic plays it.
 */
using UnityEngine;
using System;

public class MusicMixerBehaviour : MusicBehaviour
{

    public AudioClip[] audioResources;

    protected override void InitMusic()
    {
        System.Random rnd = new System.Random();
        musicSource = GetComponent<AudioSource>();
        musicSource.clip = audioResources[rnd.Next(0, audioResources.Length)];
        Debug.Log("override");
        base.InitMusic();

    }
}
