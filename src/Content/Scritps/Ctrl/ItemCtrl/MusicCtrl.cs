/*
 * Plays background music through the AudioSource on the constructor's GameObject. Clips are loaded
 * with WaveLoader from bytes or a URL, and time is mapped to a 30-frames-per-second timeline for
 * seeking and progress. ctrlPlaying records whether the controller wants sound, apart from
 * AudioSource.isPlaying, so a seek can restart a source that has stopped. Selecting an item plays
 * it and saves it as the current app's music.
 */
using System;
using UnityEngine;

namespace Content.Scritps.Ctrl.ItemCtrl
{
    public class MusicCtrl : BaseCtrl
    {
        private readonly AudioSource _audioSource;
        /// <summary>
        /// Set to true by every play method and by ContinuePlay; set to false by pause, exit and
        /// reset.
        /// </summary>
        private bool ctrlPlaying;

        public override void Destroy()
        {
            //do not thing
        }

        public MusicCtrl(GameObject _root, BaseCtrl dependency = null) : base(dependency)
        {
            resObject = _root;
            // The AudioSource is looked up only once here, so the GameObject must already have
            // one.
            _audioSource = resObject.GetComponent<AudioSource>();
        }

        public override void ExitPlay()
        {
            ctrlPlaying = false;
            _audioSource.Stop();
        }

        public override void ContinuePlay()
        {
            ctrlPlaying = true;
            _audioSource.UnPause();
        }

        public override void PausePlay()
        {
            ctrlPlaying = false;
            _audioSource.Pause();
        }

        public override void ResetState()
        {
            ctrlPlaying = false;
            _audioSource.Stop();
        }

        protected override void PlayResData(byte[] datas, ResItem resItem, Action onCall)
        {
            ctrlPlaying = true;
            bindResItem = resItem;
            // Imported bytes are decoded by WaveLoader under the full URL, with resUrl as the
            // third argument. PlayOut passes the item's name there instead, and no bytes.
            _audioSource.clip = WaveLoader.WaveLoader.LoadAudioClip(resItem.fullResUrl, datas, resItem.resUrl);
            _audioSource.time = 0;
            _audioSource.Play();
            GlobalInteraction.OnMusicChange(resItem, itemType);
            onCall.Invoke();
        }

        protected override void PlayInner(ResItem resItem)
        {
            ctrlPlaying = true;
            bindResItem = resItem;
            _audioSource.Stop();
            // Inner music items carry no clip. The source is stopped and emptied, so seeks return
            // early and the frame getters give -1 until another item loads.
            _audioSource.clip = null;
            GlobalInteraction.OnMusicChange(resItem, itemType);
        }

        protected override void PlayOut(ResItem resItem)
        {
            ctrlPlaying = true;
            bindResItem = resItem;
            _audioSource.clip = WaveLoader.WaveLoader.LoadAudioClip(resItem.fullResUrl, null, resItem.name);
            _audioSource.time = 0;
            _audioSource.Play();
            GlobalInteraction.OnMusicChange(resItem, itemType);
        }

        public override void ForwardBack(int addFrame)
        {
            if (_audioSource.clip == null)
            {
                return;
            }

            float timeNow = _audioSource.time;
            float length = _audioSource.clip.length;
            // Each frame step is 0.033 s, so addFrame 30 moves about 0.99 s. The result is clamped
            // to 0 through the clip length, so at 2 s a step of -90 frames (-2.97 s) lands on 0.
            _audioSource.time = Mathf.Clamp(timeNow + addFrame * 0.033f, 0, length);

            // Restarts the source when it is no longer playing (for example at the clip's end)
            // while the controller still counts as playing.
            if (!_audioSource.isPlaying && ctrlPlaying)
            {
                _audioSource.Play();
            }
        }

        public override void JumpToPercent(float percent)
        {
            if (_audioSource.clip == null)
            {
                return;
            }

            float length = _audioSource.clip.length;
            // percent scales the clip length with no clamp; 0.25 of a 120 s clip seeks to 30 s.
            _audioSource.time = length * percent;
            if (!_audioSource.isPlaying && ctrlPlaying)
            {
                _audioSource.Play();
            }
        }

        public override int GetCurrentPlayTimeFrame()
        {
            if (_audioSource.clip == null)
            {
                return -1;
            }

            // Converts seconds to frames at 30 per second, truncated; 4.5 s gives frame 135.
            return (int)(_audioSource.time * 30f);
        }

        public override int GetResTimeFrame()
        {
            if (_audioSource.clip == null)
            {
                return -1;
            }

            float length = _audioSource.clip.length;
            return (int)(length * 30f);
        }

        public override void OnSelectItem(ResItem itemPreviewResItem)
        {
            PlayRes(itemPreviewResItem);
            DictDataManager.Instance.GetCurApp().musicResItem = itemPreviewResItem;
            DictDataManager.Instance.SaveAppProjectData();
        }

        public override ItemType itemType => ItemType.Music;
    }
}
