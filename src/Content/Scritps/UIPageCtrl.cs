/*
 * Loads UI page prefabs from Resources under "UI/<name>", keeps one cached instance per name, and
 * shows or hides them by moving them between the ShowTrans and HideTrans parents while toggling
 * them active. Most public methods are thin wrappers over ShowPage or HidePage for a fixed page
 * name. Some also switch the avatar scene through VRMInstanceCtrl, or hand data to the page's
 * component after it is shown. Pages requested with newInstance skip the cache, so HidePage cannot
 * reach them. The static Instance is set in Awake and used as the single access point.
 */
using System;
using System.Collections.Generic;
using MediaPipe.FaceMesh;
using UnityEngine;
using UnityEngine.Serialization;
using MILAREL.UI;

namespace Content.Scritps
{
	/// <summary>
	///   <para>页面管理</para>
	/// </summary>
	public class UIPageCtrl : MonoBehaviour
	{
		public GameObject     Inspector;
		public GameObject     arPage;
		/// <summary>
		/// Parent for visible pages; the default ShowPage overload reparents here.
		/// </summary>
		public Transform      ShowTrans;
		/// <summary>
		/// HidePage parks deactivated pages under this parent, and they stay cached for reuse.
		/// </summary>
		public Transform      HideTrans;
		/// <summary>
		/// Assigned in Awake, so it is only usable by code that runs after this object's Awake.
		/// </summary>
		public static UIPageCtrl Instance;

		private void Awake()
		{
			Instance = this;
		}

		// Start is called before the first frame update
		private void Start()
		{
			// The handler receives the webcam start result and reacts only when it is false.
			WebcamInput.OnPlaySuccesse += OnWebCamPlaySuccess;
			this.gameObject.AddComponent<AutoCanvasScaler>();
		}

		/// <summary>
		///   <para>登记权限结果</para>
		/// </summary>
		/// <param name="obj"></param>
		private void OnWebCamPlaySuccess(bool obj)
		{
			if (!obj)
				ShowTips("暂时无法启动摄像机,你可以尝试重启app后再尝试");
		}

		/// <summary>
		/// HidePage does nothing for a page that was never loaded, so the hide step also works the
		/// first time this runs.
		/// </summary>
		public void OpenMainPage()
		{
			HidePage("AvatarUIPage");
			VRMInstanceCtrl.Instance.EnterMainScene();
			ShowPage("MainUIPage");
		}

		public void ShowAvatarPage()
		{
			HidePage("MainUIPage");
			VRMInstanceCtrl.Instance.EnterAvatarScene();
			ShowPage("AvatarUIPage");
		}

		public void ShowAIDesktopGirlPage()
		{
			HidePage("MainUIPage");
			VRMInstanceCtrl.Instance.EnterAvatarScene();
			HomeInstanceCtrl.Instance.LoadHomeAvatar();
			// Uses the parent overload with this transform, so the page is not placed under
			// ShowTrans and is not scaled by UpdateScaleByAvatar.
			ShowPage("AIDesktopGirlPage",transform);
		}
		
		public void ShowYesAndNo(string desc, string yes, string no, Action<bool> onSelectCall)
		{
			// Each call creates a fresh dialog that is never stored in pages, so
			// HidePage("BoxYesAndNo") will not find it.
			var ui = ShowPage("BoxYesAndNo", newInstance: true);
			var yesAndNo = ui.GetComponent<BoxYesAndNo>();
			yesAndNo.Show(desc, yes, no, onSelectCall);
		}

		public void ShowSaveStagePop(string desc, string yes, string no, Action<bool, string> onSelectCall)
		{
			var ui = ShowPage("SaveStagePopPage");
			var pop = ui.GetComponent<SaveStagePopPage>();
			pop.Show(desc, onSelectCall);
		}
		
		public void ShowLoading(string desc)
		{
			XDebug.LogWarning("ShowLoading " + desc);
			// GetPage only loads or fetches the cached page; it is neither reparented nor
			// activated here.
			var ui      = GetPage("LoadingPage");
			var pop     = ui.GetComponent<LoadingPage>();

			// desc is used as a key that TextManager.GetText resolves.
			pop.AddShow(TextManager.GetText(desc));
		}

		public void HideLoading()
		{
			XDebug.LogWarning("HideLoading");
			var ui  = GetPage("LoadingPage");
			var pop = ui.GetComponent<LoadingPage>();
			pop.AddHide();
		}

		public void ShowProfilePage()
		{
			ShowPage("ProfilePage");
		}

		public void HideProfilePage()
		{
			HidePage("ProfilePage");
		}

		public void ShowTips(string key)
		{
			// Each tip is a new uncached instance, so several tips can be open at once.
			var ui  = ShowPage("TipsPage", newInstance: true);
			var tip = ui.GetComponent<TipsPage>();
			tip.ShowTips(key);
		}

		public void ShowZipModelSelect(string zipDirPath,ItemType _itemType)
		{
			var ui                 = ShowPage("SelectZipModelPage");
			var selectZipModelPage = ui.GetComponent<SelectZipModelFileCtrl>();
			selectZipModelPage.ShowZipFile(zipDirPath, _itemType);
		}
		
		public void ShowVRMLicensePage(VRM.VRMMeta vrmMeta)
		{
			var ui               = ShowPage("VRMLicensePage");
			var vrmLicensePage   = ui.GetComponent<VRMLicensePage>();
			vrmLicensePage.ShowLicense(vrmMeta);
		}

		/// <summary>
		///   <para>显示许可证界面</para>
		/// </summary>
		public void ShowPMXLicensePage(string pmxFileFullPath,bool force)
		{
			var ui             = ShowPage("PMXLicensePage");
			var pmxLicensePage = ui.GetComponent<PMXLicensePage>();
			// If ShowLicense returns false, the page that was just shown is hidden again straight
			// away.
			if (!pmxLicensePage.ShowLicense(pmxFileFullPath,force))
			{
				HidePage("PMXLicensePage");
			}
		}

		public void ShowDirLicensePage(string dir)
		{
			var ui             = ShowPage("PMXLicensePage");
			var pmxLicensePage = ui.GetComponent<PMXLicensePage>();
			if (!pmxLicensePage.ShowDirLicense(dir))
			{
				HidePage("PMXLicensePage");
			}
		}

		public void ShowExceptionTips(string exceptionStackTrace)
		{
			var ui             = ShowPage("ExceptionPage");
			var exceptionPage  = ui.GetComponent<ExceptionPage>();
			exceptionPage.ShowTips(exceptionStackTrace);
		}

		public void OpenSetting(string toggleName)
		{
			var           ui          = ShowPage("SettingPage");
			// A null or empty toggleName opens the page without selecting a toggle.
			if (!string.IsNullOrEmpty(toggleName))
			{
				var settingPage  = ui.GetComponent<SettingPage>();
				settingPage.ShowToggle(toggleName);
			}
		}

		public void HideSetting()
		{
			HidePage("SettingPage");
		}

		public void ShowImportPage(ItemType itemType)
		{
			var ui         = ShowPage("ImportPage");
			var settingPage = ui.GetComponent<ImportPage>();
			settingPage.OpenItemType(itemType);
		}

		public void HideImportPage()
		{
			HidePage("ImportPage");
		}
		
		public void ShowFaceLandMarkPage()
		{
			// The camera check runs first, so on an Android device with no camera the no-camera
			// tip is shown.
			if (WebCamTexture.devices.Length == 0)
			{
				ShowTips("没有摄像头,无法启动面部追踪"); return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				ShowTips("Not Support On Android"); return;
			}
			ShowPage("FaceTracingPage");
		}

		public void HideFaceLandMarkPage()
		{
			HidePage("FaceTracingPage");
		}
		
		public void ShowFullLandMarkPage()
		{
			if (WebCamTexture.devices.Length == 0)
			{
				ShowTips("没有摄像头,无法启动面部追踪"); return;
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				ShowTips("Not Support On Android"); return;
			}
			ShowPage("BodyTracingPage");
		}

		public void HideFullLandMarkPage()
		{
			HidePage("BodyTracingPage");
		}

		public void ShowProgress(float progress)
		{
			// Updates the cached loading page without activating it.
			var ui           = GetPage("LoadingPage");
			var loadingPage  = ui.GetComponent<LoadingPage>();
			loadingPage.ShowProgress(progress);
		}

		public void OpenARModePage()
		{
			// arPage is a scene reference toggled directly, outside the pages cache.
			arPage.SetActive(true);
		}

		public void CloseARModePage()
		{
			arPage.SetActive(false);
		}

		public void ShowMaterialPage()
		{
			ShowPage("MaterialPage");
		}

		public void HideMaterialPage()
		{
			HidePage("MaterialPage");
		}

		public void OpenMeshSplitPage()
		{
			ShowPage("MeshSplitPage");
		}

		public void HideMeshSplitPage()
		{
			HidePage("MeshSplitPage");
		}

		public void OpenGamePlayPage()
		{
			ShowPage("GamePlayPage");
		}

		public void HideGamePlayPage()
		{
			HidePage("GamePlayPage");
		}

		public void OpenChangeSKinPage()
		{
			ShowPage("SkinChangePage");
		}

		public void HideChangePage()
		{
			HidePage("SkinChangePage");
		}
		public void OpenGirlFriendPage()
		{
			ShowPage("GirlFriendChatPage");
		}

		public void HideGirlFriendPage()
		{
			HidePage("GirlFriendChatPage");
		}

		/// <summary>
		/// Cache of page instances keyed by page name; entries are added by GetPage and never
		/// removed.
		/// </summary>
		private Dictionary<String, GameObject> pages = new Dictionary<String, GameObject>();

		/// <summary>
		/// Order matters: ResetTrans zeroes the offsets and resets the scale, so
		/// UpdateScaleByAvatar must run after it or its placement would be overwritten.
		/// </summary>
		public GameObject ShowPage(string pageName,bool newInstance=false)
		{
			var page = GetPage(pageName, newInstance);
			page.transform.SetParent(ShowTrans);
			ResetTrans(page.transform);
			var rect = page.GetComponent<RectTransform>();
			UpdateScaleByAvatar(rect);
			page.SetActive(true);
			return page;
		}
		
		public GameObject ShowPage(string pageName,Transform parent,bool newInstance=false)
		{
			var page = GetPage(pageName, newInstance);
			page.transform.SetParent(parent);
			ResetTrans(page.transform);
			page.SetActive(true);
			return page;
		}

		/// <summary>
		/// Stretches the page to fill its parent, with zero offsets, a centered pivot and unit
		/// scale; the page must have a RectTransform.
		/// </summary>
		private void ResetTrans(Transform pageTransform)
		{
			var rt = pageTransform.GetComponent<RectTransform>();

			rt.anchorMin = new Vector2(0,0);
			rt.anchorMax = new Vector2(1,1);
			rt.pivot     = new Vector2(0.5f,0.5f) ;
			rt.offsetMin = Vector2.zero;
			rt.offsetMax = Vector2.zero;
			rt.localScale = Vector3.one;
		}

		public void HidePage(string pageName)
		{
			if (pages.TryGetValue(pageName, out var page))
			{
				page.SetActive(false);
				page.transform.SetParent(HideTrans);
			}
		}

		public bool HasShowedPage(string pageName)
		{
			// The "page &&" test uses Unity's object truth check, so a destroyed cached page
			// counts as not shown.
			return pages.TryGetValue(pageName, out var page) && page && page.activeSelf;
		}

		/// <summary>
		/// With newInstance the result is never cached; otherwise the first request loads the page
		/// and later requests return that same object.
		/// </summary>
		private GameObject GetPage(string pageName, bool newInstance = false)
		{
			if (newInstance)
			{
				return LoadPage(pageName);
			}

			if (pages.TryGetValue(pageName, out var page))
			{
				return page;
			}

			var newPage = LoadPage(pageName);
			pages[pageName] = newPage;
			return newPage;
		}

		private GameObject LoadPage(string pageName)
		{
			var path    = "UI/" + pageName;
			// Resources.Load returns null if no prefab exists at the path, and Instantiate then
			// throws.
			var newPage = Resources.Load<GameObject>(path);
			newPage      = Instantiate(newPage);
			// Renaming drops the "(Clone)" suffix that Instantiate adds.
			newPage.name = pageName;
			return newPage;
		}

		/// <summary>
		/// Shrinks the page and moves it to the half of the canvas away from the avatar. For
		/// example, with Screen.width 1000 and the avatar at screen x 700, the right branch gives
		/// 0.7, capped to 0.5; on a canvas 1920 wide, value = -960 + 480 = -480, so the half-size
		/// page fills the left half. With a positive screen width the ratio is at least 0.5 in
		/// either branch, so the cap always yields 0.5.
		/// </summary>
		public void UpdateScaleByAvatar(Transform page)
		{
			// Requires Camera.main and VRMInstanceCtrl.Instance.AvatarRoot to exist.
			var camera     = Camera.main;
			var pos        = VRMInstanceCtrl.Instance.AvatarRoot.transform.position;
			var screenPos = camera.WorldToScreenPoint(pos);

			float scale = 1;
			// Assumes this component sits on the canvas root, whose RectTransform width drives the
			// offset.
			var canvasRectTransform = this.GetComponent<RectTransform>();
			var rect = page.GetComponent<RectTransform>();
			if (screenPos.x > Screen.width * 0.5f)
			{
				scale              = screenPos.x / Screen.width;
				scale              = Mathf.Min(scale, 0.5f);
				page.localScale    = new Vector3(scale, scale, 1);
				var value = -canvasRectTransform.rect.width * 0.5f + canvasRectTransform.rect.width * scale * 0.5f;
				rect.offsetMin = new Vector2(value, 0);
				rect.offsetMax = new Vector2(value, 0);
			}
			else
			{
				scale              = (Screen.width - screenPos.x) / Screen.width;
				scale              = Mathf.Min(scale, 0.5f);
				page.localScale    = new Vector3(scale, scale, 1);
				
				var value = +canvasRectTransform.rect.width * 0.5f - canvasRectTransform.rect.width * scale * 0.5f;
				rect.offsetMin = new Vector2(value, 0);
				rect.offsetMax = new Vector2(value, 0);
			}
		}

		/// <summary>
		/// 	将内容放到屏幕位置
		/// </summary>
		/// <param name="screenPoint"></param>
		public void SetContentScreenPos(RectTransform _parentRect, Vector3 screenPoint,bool border)
		{
			// Converts the screen point into the canvas's local space, using the canvas world
			// camera. With border set, it then pushes the content sideways by half its width plus
			// 200, toward the screen center. For example, a point at local x 300 on the right half
			// with a 400-wide rect becomes 300 - 200 - 200 = -100.
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(this.GetComponent<RectTransform>(),
				screenPoint, this.GetComponent<Canvas>().worldCamera, out localPoint);
			Rect _rect           = _parentRect.rect;
			Vector2 anchoredPosition = _parentRect.anchoredPosition;
			anchoredPosition = localPoint;
			if (screenPoint.x > Screen.width * 0.5f)
			{
				if (border)
				{
					anchoredPosition            -= new Vector2(_rect.width * 0.5f, 0);
					anchoredPosition            -= new Vector2(200, 0);
				}
			}
			else
			{
				if (border)
				{
					anchoredPosition            += new Vector2(_rect.width * 0.5f, 0);
					anchoredPosition            += new Vector2(200, 0);
				}
			}
			
			// Only y is clamped afterwards; x is applied as computed.
			CorrectAnchorPos(_parentRect, this.GetComponent<RectTransform>().rect, anchoredPosition);
		}
		/// <summary>
		/// Clamps y to the range from -height/2 to height/2 - 60 of the given rect and leaves x
		/// unchanged. With height 1080 the range is -540 to 480, so y = 500 becomes 480.
		/// </summary>
		public void CorrectAnchorPos(RectTransform rectTransform,Rect rect, Vector2 anchoredPosition)
		{
			if (anchoredPosition.y < -rect.height * 0.5f)
			{
				anchoredPosition.y = (-rect.height * 0.5f);
			}
			if (anchoredPosition.y > rect.height * 0.5f -60 )
			{
				anchoredPosition.y = (rect.height * 0.5f - 60);
			}

			rectTransform.anchoredPosition = anchoredPosition;
		}
	}
}
