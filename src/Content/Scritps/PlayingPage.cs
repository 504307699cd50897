/*
 * Replay control panel. The owner passes time, step, jump, pause and exit handlers through
 * SetCallBack and starts a run with Play. Update then queries the current time each frame and
 * moves the progress slider without firing its listener. Every control except exit restarts the
 * auto-hide timer, while Play hides the panel at once.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Content.Scritps
{
    public class PlayingPage : MonoBehaviour
	{
		public GameObject menu;
		public GameObject exitPlayBtn;
		public GameObject continueOrPauseBtn;
		public GameObject continueIcon;
		public GameObject pausedIcon;
		/// <summary>
		/// Whether the run is playing; it decides which of continueIcon and pausedIcon is shown.
		/// </summary>
		bool _playing;

		public GameObject forward1;
		public GameObject forward2;
		public GameObject back1;
		public GameObject back2;
		public Slider slidder;
		public TMP_Text current;
		public TMP_Text total;
		public AutoCanvasGroupAlphaHide autoCanvasGroupAlphaHide;

        private Action exit;
		private Action<bool> continuePlay;
		private Action<int> forwardBackCall;
		private Action<float> jumpToCall;
		private Func<int> videoTimeCall;
		/// <summary>
		/// Total length passed to Play; the slider shows the current time as a fraction of it.
		/// </summary>
		private int maxVideoTimeFrame;

        void Start()
		{
			MILAREL.UI.UGUIEventListener.Get(forward1).onClick = OnForward1Click;
			MILAREL.UI.UGUIEventListener.Get(forward2).onClick = OnForward2Click;
			MILAREL.UI.UGUIEventListener.Get(back1).onClick = OnBack1Click;
			MILAREL.UI.UGUIEventListener.Get(back2).onClick = OnBack2Click;
			MILAREL.UI.UGUIEventListener.Get(exitPlayBtn).onClick = OnExitPlayClick;
			MILAREL.UI.UGUIEventListener.Get(continueOrPauseBtn).onClick = OnContinueOrPausedClick;
			slidder.onValueChanged.AddListener(OnSlider);
		}

		private void OnMenuClick(GameObject obj)
		{

		}

		/// <summary>
		/// videoTimeCall is invoked without a null check, so SetCallBack must run before the first
		/// Update. Multiplying by 1f makes the division fractional: 150 of 300 sets the slider to
		/// 0.5.
		/// </summary>
		public void Update()
		{
			var time = videoTimeCall.Invoke();
			current.text = time.ToString();
			slidder.SetValueWithoutNotify(time*1f / maxVideoTimeFrame);
		}


		/// <summary>
		/// Only user drags reach here, since Update sets the value without notification; the slider
		/// fraction goes straight to jumpToCall.
		/// </summary>
		private void OnSlider(float arg0)
		{
			jumpToCall?.Invoke(arg0);
			autoCanvasGroupAlphaHide.ResetIdle();
		}

		/// <summary>
		/// The back and forward buttons pass -5, -1, 1 and 5 to forwardBackCall.
		/// </summary>
		private void OnBack2Click(GameObject obj)
		{
			forwardBackCall.Invoke(-5);
			autoCanvasGroupAlphaHide.ResetIdle();
		}

		private void OnBack1Click(GameObject obj)
		{
			forwardBackCall.Invoke(-1);
			autoCanvasGroupAlphaHide.ResetIdle();
		}

		private void OnForward2Click(GameObject obj)
		{
			forwardBackCall.Invoke(5);
			autoCanvasGroupAlphaHide.ResetIdle();
		}

		private void OnForward1Click(GameObject obj)
		{
			forwardBackCall.Invoke(1);
			autoCanvasGroupAlphaHide.ResetIdle();
		}

		private void OnContinueOrPausedClick(GameObject obj)
		{
			_playing = !_playing;
			if (_playing)
			{
				continueIcon.SetActive(false);
				pausedIcon.SetActive(true);
			}
			else
			{
				continueIcon.SetActive(true);
				pausedIcon.SetActive(false);
			}
			continuePlay.Invoke(_playing);
			autoCanvasGroupAlphaHide.ResetIdle();
		}

		private void OnExitPlayClick(GameObject obj)
		{
			_playing = false;
			exit.Invoke();
		}

		public void Play(int totalFrame)
		{
			this.maxVideoTimeFrame = totalFrame;
			slidder.SetValueWithoutNotify(0);
			total.text = maxVideoTimeFrame.ToString();
			continueIcon.SetActive(false);
			pausedIcon.SetActive(true);
			_playing = true;
			autoCanvasGroupAlphaHide.ResetAlpha();
		}

        public void SetCallBack(Action<bool> onContinuePlay, Action onExitPlay, Action<int> _forwardback, Action<float> _jumpTo,
			Func<int> _videoTimeCall)
        {
			continuePlay = onContinuePlay;
			this.exit = onExitPlay;
			forwardBackCall = _forwardback;
			jumpToCall = _jumpTo;
			videoTimeCall = _videoTimeCall;
		}
    }
}
