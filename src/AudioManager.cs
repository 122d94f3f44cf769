/*
 * Plays the game's sounds through six separate AudioSources, so music, the intro, the answer-lock
 * sound, the wrong-answer sound and one-shot effects can overlap or be stopped independently.
 * Per-question clips are grouped into packs keyed by value and copied into a dictionary in Awake.
 * Each value-based Play method does nothing when that value has no pack or the pack lacks the
 * clip. Other scripts reach the single instance through the static Instance field.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake sets this and survives scene loads; any later copy destroys its
    /// own GameObject.
    /// </summary>
    public static AudioManager Instance;

    public AudioSource sfxSource;
    public AudioSource bgmSource;
    public AudioSource answerSource;
    public AudioSource introSource;
    public AudioSource menuMusicSource;
    public AudioSource wrongAnswerSource;


    [System.Serializable]
    public class QuestionSoundPack
    {
        public int value;
        public AudioClip intro;
        public AudioClip question;
        public AudioClip answerLock; 
        public AudioClip correct;
        public AudioClip wrong;
        
    }

    /// <summary>
    /// This list is edited in the Inspector. If two packs share a value, the later one in the list
    /// replaces the earlier in soundMap.
    /// </summary>
    public List<QuestionSoundPack> questionSoundPacks;
    private Dictionary<int, QuestionSoundPack> soundMap = new();

    public AudioClip bgm500_1000;
    public AudioClip menuMusic; 
    
    public AudioClip lifeline5050Sound;
    public AudioClip audienceLifelineSound;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        // Keying by value means PlayIntro(500) finds the pack whose value field is 500.
        foreach (var q in questionSoundPacks)
        {
            soundMap[q.value] = q;
        }
    }

    public void PlayIntro(int value)
    {
        if (soundMap.ContainsKey(value) && soundMap[value].intro != null)
        {
            // Stopping first makes each call restart the intro from its beginning.
            introSource.Stop();
            introSource.clip = soundMap[value].intro;
            introSource.Play();
        }
    }

    public void PlayQuestion(int value)
    {
        // Value 1000 never plays a question clip, even if its pack has one.
        if (value == 1000)
            return;
        
        if (soundMap.ContainsKey(value) && soundMap[value].question != null)
        {
            // PlayOneShot lets clips overlap on sfxSource, but StopQuestionAudio stops all of
            // them, including correct-answer and lifeline one-shots.
            sfxSource.PlayOneShot(soundMap[value].question);
        }
    }

    public void PlayAnswerLock(int value)
    {
        if (soundMap.ContainsKey(value) && soundMap[value].answerLock != null)
        {
            answerSource.Stop();
            answerSource.clip = soundMap[value].answerLock;
            answerSource.Play();
        }
    }

    public void PlayCorrectAnswer(int value)
    {
        if (soundMap.ContainsKey(value) && soundMap[value].correct != null)
        {
            // Cuts the answer-lock clip so it is not heard under the correct-answer sound.
            answerSource.Stop();
            sfxSource.PlayOneShot(soundMap[value].correct);
        }
    }

    public void PlayBGM500()
    {
        if (bgm500_1000 != null)
        {
            // Calling this again while the same clip loops leaves it running instead of restarting
            // it.
            if (bgmSource.isPlaying && bgmSource.clip == bgm500_1000)
                return;

            bgmSource.clip = bgm500_1000;
            bgmSource.loop = true;
            bgmSource.Play();
        }
    }

    public void StopBGM()
    {
        bgmSource.Stop();
    }

    public void StopQuestionAudio()
    {
        if (sfxSource.isPlaying)
            sfxSource.Stop();
    }

    public void PlayMenuMusic()
    {
        if (menuMusic != null)
        {
            menuMusicSource.clip = menuMusic;
            menuMusicSource.loop = true;
            menuMusicSource.Play();
        }
    }

    public void StopMenuMusic()
    {
        if (menuMusicSource.isPlaying)
            menuMusicSource.Stop();
    }
    
    public void PlayWrongAnswer(int value)
    {
        if (soundMap.ContainsKey(value) && soundMap[value].wrong != null)
        {
            // Zatrzymaj, jeśli już coś grało wcześniej
            wrongAnswerSource.Stop();

            // Ustaw i odtwórz dźwięk błędu
            wrongAnswerSource.clip = soundMap[value].wrong;
            wrongAnswerSource.Play();
        }
    }

    public void StopWrongAnswer()
    {
        if (wrongAnswerSource != null)
        {
            wrongAnswerSource.Stop();
            wrongAnswerSource.clip = null;
        }
    }
    
    /// <summary>
    /// This stops both music sources as well as the effects.
    /// </summary>
    public void StopAllSFX()
    {
       
        if (introSource.isPlaying) introSource.Stop();
     
        if (bgmSource.isPlaying) bgmSource.Stop();
       
        if (sfxSource.isPlaying) sfxSource.Stop();
        
        if (answerSource.isPlaying) answerSource.Stop();
        
        if (wrongAnswerSource.isPlaying) wrongAnswerSource.Stop();
        
        if (menuMusicSource.isPlaying) menuMusicSource.Stop();
        
    }
    
    public void Play5050Sound()
    {
        if (lifeline5050Sound != null)
        {
            sfxSource.PlayOneShot(lifeline5050Sound);
        }
    }

    public void PlayAudienceSound()
    {
        if (audienceLifelineSound != null)
        {
            sfxSource.PlayOneShot(audienceLifelineSound);
        }
    }

    
}
