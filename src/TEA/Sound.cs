/*
 * Wraps the XNA XACT audio engine. The constructor loads the engine settings, the sound bank and
 * three wave banks from fixed content paths, and each play call fetches a fresh Cue by name. Music
 * and briefing each hold one cue that is stopped before a new one starts. Sound effects and voices
 * are kept in lists that Update prunes of finished cues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace TEA
{
    public class Sound
    {
        public AudioEngine audio_engine;
        public WaveBank bgmusic;
        public WaveBank soundfx;
        public WaveBank voice;
        public SoundBank sound_bank;
        public Cue bgm;
        public AudioListener listener = new AudioListener();
        public AudioEmitter emitter = new AudioEmitter();
        public List<Cue> sfx;
        public Cue briefing;
        public List<Cue> voices;
        /// <summary>
        /// Cap on sound effects playing at once; PlaySfx drops requests beyond it until Update
        /// removes finished cues.
        /// </summary>
        public int maxSfx;

        public Sound ()
        {
            audio_engine = new AudioEngine("Content\\Audio\\Music_Archive.xgs");
            sound_bank = new SoundBank(audio_engine, "Content\\Audio\\Sound.xsb");
            bgmusic = new WaveBank(audio_engine, "Content\\Audio\\BGM.xwb", 0, 2);
            soundfx = new WaveBank(audio_engine, "Content\\Audio\\SFX.xwb", 0, 2);
            voice = new WaveBank(audio_engine, "Content\\Audio\\Voice.xwb", 0, 2);
            sfx = new List<Cue>();
            voices = new List<Cue>();
            maxSfx = 15;
        }

        public void Update(GameTime gametime)
        {
            // Runs from the end so that removing a cue does not skip the next one.
            for (int i = sfx.Count - 1; i >= 0; i--)
            {
                if (!sfx[i].IsPlaying)
                {
                    sfx.Remove(sfx[i]);
                }
            }

            for (int i = voices.Count - 1; i >= 0; i--)
            {
                if (!voices[i].IsPlaying)
                {
                    voices.Remove(voices[i]);
                }
            }
        }

        public void Load(string first_song)
        {
        }

        public void PlayMusic(string song_name)
        {
            // Stopping first means only one music cue plays at a time.
            StopMusic();
            bgm = sound_bank.GetCue(song_name);
            bgm.SetVariable("Distance", 0);
            bgm.Play();
        }

        /// <summary>
        /// Pauses rather than lowering the volume; UnSoftenMusic resumes the same cue.
        /// </summary>
        public void SoftenMusic()
        {
            bgm.Pause();
        }

        public void UnSoftenMusic()
        {
            bgm.Resume();
        }

        public void StopMusic()
        {
            // bgm starts null, so on the first call Stop throws and the empty catch swallows it;
            // audio_engine.Update then runs only when a cue was actually stopped.
            try
            {
                bgm.Stop(AudioStopOptions.Immediate);
                bgm = null;
                audio_engine.Update();
            }
            catch { }
        }

        public void PauseMusic()
        {
            bgm.Pause();
        }

        public void PlaySfx(string cue_name)
        {
            if (sfx.Count < maxSfx)
            {
                sfx.Add(sound_bank.GetCue(cue_name));
                sfx[sfx.Count - 1].Play();
            }
        }

        public void PlayVoice(string cue_name)
        {
            // Voices have no cap, unlike sound effects.
            voices.Add(sound_bank.GetCue(cue_name));
            voices[voices.Count - 1].Play();
        }

        public void PlayBriefing(string cue_name)
        {
            StopBriefing();
            briefing = sound_bank.GetCue(cue_name);
            briefing.Play();
        }

        public void StopBriefing()
        {
            try
            {
                briefing.Stop(AudioStopOptions.Immediate);
                briefing = null;
                audio_engine.Update();
            }
            catch { }
        }
    }
}
