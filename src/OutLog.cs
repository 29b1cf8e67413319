/*
 * Collects Unity log messages into capped per-severity lists and shows them, along with debug
 * tools, in an on-screen IMGUI window. Init must run first. It creates the styles, sizes
 * everything from the screen and registers HandleLog, which files each message and stack trace
 * into the normal, warning or error list. OnGUI draws a corner toggle and, while showlog is set, a
 * window. Its tabs show logs, switch server endpoints and map, reset local data, edit Photon
 * settings, or change the selected hero. The selection fields, showlog and instance are public
 * statics, readable without a reference to the component.
 */
using SmartLocalization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class OutLog : MonoBehaviour
{
	/// <summary>
	/// The three severity lists are static, so entries outlive any one instance. Log fills each one
	/// and caps it at maxAmount by dropping the oldest entry.
	/// </summary>
	private static List<string> normal = new List<string>();

	private static List<string> warning = new List<string>();

	private static List<string> error = new List<string>();

	/// <summary>
	/// Holds raw messages only, without stack traces, capped the same way as the severity lists.
	/// </summary>
	private static List<string> mWriteTxt = new List<string>();

	/// <summary>
	/// Tab index from the top selection grid: 0–2 are the log lists, 3 is config, 4 is an empty
	/// panel and 5 is heroes.
	/// </summary>
	private int selectType;

	/// <summary>
	/// Built on the first frame the heroes tab is shown with a non-empty hero list, then reused.
	/// </summary>
	private GUIContent[] selectHeroGrid;

	private string[] selectGrid = new string[6]
	{
		"Normal",
		"Warning",
		"Error",
		"Config",
		"OneSDK",
		"Heroes"
	};

	private string[] selectMapGrid = new string[7]
	{
		"Map0",
		"Map1",
		"Map2",
		"Map3",
		"Map4",
		"Map5",
		"Random"
	};

	private string[] selectServerGrid = new string[4]
	{
		"Official",
		"Intranet",
		"Test",
		"Custom"
	};

	/// <summary>
	/// Index into selectMapGrid; 6 selects Random and is restored by Init.
	/// </summary>
	public static int selectMap = 6;

	/// <summary>
	/// Index into selectServerGrid, mapped to endpoints by SetServerConfig; 3 uses the custom URL
	/// fields.
	/// </summary>
	public static int selectServer = 0;

	public static int selectHero = 0;

	private static string customLoginUrl = "Login URL";

	private static string customAPIUrl = "API URL";

	private string outpath;

	private Rect windowRect = new Rect(20f, 20f, 120f, 50f);

	public static bool showlog = false;

	/// <summary>
	/// Counts OnClickSwitch calls while the window is hidden; reset by Init and by Close.
	/// </summary>
	private static int clickAmount = 0;

	private GUIStyle style;

	private GUIStyle contentStyle;

	private GUIStyle styleBar;

	private Vector2 scrollPos = Vector2.zero;

	/// <summary>
	/// Base unit for every size in the window. SetSizeRef sets it to 5% of the screen height; it is
	/// zero until then.
	/// </summary>
	private float height;

	private float winWidth;

	private float winHeight;

	/// <summary>
	/// The cap is checked before adding, so a list keeps at most maxAmount entries.
	/// </summary>
	private const int maxAmount = 400;

	public static OutLog instance;

	public void Init()
	{
		instance = this;
		showlog = false;
		clickAmount = 0;
		selectMap = 6;
		style = new GUIStyle();
		style.fontSize = 32;
		contentStyle = new GUIStyle();
		contentStyle.imagePosition = ImagePosition.ImageAbove;
		contentStyle.margin = new RectOffset(5, 5, 5, 5);
		contentStyle.normal.textColor = Color.white;
		// height may still be zero here, so SetSizeRef below recomputes these two values.
		contentStyle.fixedWidth = (int)(height * 5f);
		contentStyle.fontSize = (int)(height * 0.5f);
		styleBar = new GUIStyle();
		// On Android the device resolution is used instead of the window size. SetSizeRef writes
		// into the styles created above, so they must exist first.
		if (Application.platform == RuntimePlatform.Android)
		{
			SetSizeRef(Screen.currentResolution.width, Screen.currentResolution.height);
		}
		else
		{
			SetSizeRef(Screen.width, Screen.height);
		}
		// From here on, every Unity log message also passes through HandleLog.
		Application.RegisterLogCallback(HandleLog);
		LogNormal("Begin to collect log:" + windowRect);
	}

	public void SetSizeRef(int _width, int _height)
	{
		LogNormal("====>>SetSizeRef:" + _width + " - " + _height);
		// Example: 1920×1080 gives height 54, a 1536×864 window at (192,108), font 54, content
		// font 27 and content width 270.
		height = _height * 0.05f;
		winWidth = _width * 0.8f;
		winHeight = _height * 0.8f;
		windowRect = new Rect(_width * 0.1f, _height * 0.1f, winWidth, winHeight);
		styleBar.fixedHeight = height;
		style.fontSize = (int)height;
		contentStyle.fontSize = (int)(height * 0.5f);
		contentStyle.fixedWidth = (int)(height * 5f);
	}

	private void Update()
	{
	}

	public static void OnClickSwitch()
	{
		// Only counts while the window is hidden; the tenth call opens it.
		if (!showlog)
		{
			clickAmount++;
			if (clickAmount >= 10)
			{
				showlog = true;
			}
		}
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		if (mWriteTxt.Count >= maxAmount)
		{
			mWriteTxt.RemoveAt(0);
		}
		mWriteTxt.Add(logString);
		// Message and stack trace are stored as two separate entries in the same list, so each log
		// uses up to two slots.
		Log(type, logString);
		Log(type, stackTrace);
	}

	private void Log(LogType _type, params object[] objs)
	{
		// Assert and any other unmapped type get no list, so those messages are dropped.
		List<string> targetList = GetTargetList(_type);
		if (targetList == null)
		{
			return;
		}
		string text = string.Empty;
		// Joins the arguments with ", "; e.g. "a" and 3 become "a, 3".
		for (int i = 0; i < objs.Length; i++)
		{
			if (i == 0)
			{
				text += objs[i].ToString();
			}
			else
			{
				text = text + ", " + objs[i].ToString();
			}
		}
		// Entries are kept only in play mode.
		if (Application.isPlaying)
		{
			if (targetList.Count >= maxAmount)
			{
				targetList.RemoveAt(0);
			}
			targetList.Add(text);
		}
	}

	private void OnGUI()
	{
		// The square toggle is always drawn in the top-left corner, even while the window is
		// hidden.
		if (GUI.Button(new Rect(0f, 0f, height, height), (!showlog) ? "O" : "X"))
		{
			showlog = !showlog;
		}
		if (showlog)
		{
			// These settings change the shared GUI skin, so later IMGUI sliders use these sizes
			// too.
			GUI.skin.horizontalSlider.margin = new RectOffset(0, 0, (int)(height * 0.2f), (int)(height * 0.2f));
			GUI.skin.horizontalSlider.fixedHeight = height * 0.5f;
			GUI.skin.horizontalSliderThumb.fixedWidth = height;
			GUI.skin.horizontalSliderThumb.fixedHeight = height;
			GUI.skin.horizontalSliderThumb.stretchHeight = true;
			windowRect = GUI.Window(0, windowRect, DoMyWindow, "View Log");
		}
	}

	private void DoMyWindow(int windowID)
	{
		// Also changes the global skin's Button and Label styles, so other IMGUI buttons and
		// labels take this font size.
		GUI.skin.GetStyle("Button").fontSize = (int)(height * 0.5f);
		GUI.skin.GetStyle("Label").fontSize = (int)(height * 0.5f);
		GUILayout.BeginVertical();
		selectType = GUILayout.SelectionGrid(selectType, selectGrid, selectGrid.Length, GUILayout.Height(height));
		if (selectType <= 2)
		{
			// GetLogType also sets the label colour for the chosen list.
			List<string> targetList = GetTargetList(GetLogType(selectType));
			GUILayout.Space(height * 0.5f);
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Clear", GUILayout.Width(height * 2f), GUILayout.Height(height)))
			{
				if (targetList != null)
				{
					targetList.Clear();
				}
			}
			GUILayout.Space(height);
			if (Application.platform == RuntimePlatform.Android && GUILayout.Button("Resize", GUILayout.Width(height * 2f), GUILayout.Height(height)))
			{
				SetSizeRef(Screen.currentResolution.width, Screen.currentResolution.height);
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				GUILayout.Space(height);
			}
			float value = style.fontSize;
			GUILayout.Label("Font Size:");
			// The slider edits the log label font between 12 and 48, starting from the size
			// SetSizeRef set.
			value = GUILayout.HorizontalSlider(value, 12f, 48f, GUILayout.Width(Screen.width * 0.2f), GUILayout.Height(height));
			style.fontSize = (int)value;
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Space(height * 0.5f);
			scrollPos = GUILayout.BeginScrollView(scrollPos, false, true);
			if (targetList != null || targetList.Count > 0)
			{
				int i = 0;
				for (int count = targetList.Count; i < count; i++)
				{
					GUILayout.Label(targetList[i], style);
				}
			}
			GUILayout.EndScrollView();
		}
		else if (selectType == 3)
		{
			GUILayout.Space(height);
			GUILayout.BeginHorizontal();
			GUILayout.Label(string.Format("Select Room:{0}", selectMapGrid[selectMap]));
			GUILayout.Space(height);
			selectMap = GUILayout.SelectionGrid(selectMap, selectMapGrid, selectMapGrid.Length, GUILayout.Height(height));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Space(height);
			GUILayout.BeginHorizontal();
			GUILayout.Label("API URL:");
			selectServer = GUILayout.SelectionGrid(selectServer, selectServerGrid, selectServerGrid.Length, GUILayout.Height(height));
			if (selectServer == 3)
			{
				GUILayout.BeginVertical();
				customLoginUrl = GUILayout.TextField(customLoginUrl, GUILayout.Width(Screen.width * 0.2f), GUILayout.Height(height));
				customAPIUrl = GUILayout.TextField(customAPIUrl, GUILayout.Width(Screen.width * 0.2f), GUILayout.Height(height));
				GUILayout.EndVertical();
			}
			GUILayout.Space(height);
			if (GUILayout.Button("Apply", GUILayout.Width(height * 2f), GUILayout.Height(height)))
			{
				// Wipes all PlayerPrefs, including any saved pending order, then switches
				// endpoints and reloads the outgame scene.
				PlayerPrefs.DeleteAll();
				SetServerConfig(selectServer);
				SceneChangeManager.Instance.LoadOutGame(true);
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Space(height);
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Clear All Local Data", GUILayout.Height(height)))
			{
				PlayerPrefs.DeleteAll();
			}
			GUILayout.Space(height);
			if (GUILayout.Button("Reset Tutorial", GUILayout.Height(height)))
			{
				WebRequestManager.Instance.ReportTutorialStep(0);
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			// Photon address and port editing appears only when the server setting is self-hosted.
			if (PhotonNetwork.PhotonServerSettings.HostType == ServerSettings.HostingOption.SelfHosted)
			{
				GUILayout.Space(height);
				GUILayout.BeginHorizontal();
				GUILayout.Label("Photon Server Address:");
				PhotonNetwork.PhotonServerSettings.ServerAddress = GUILayout.TextField(PhotonNetwork.PhotonServerSettings.ServerAddress, GUILayout.Width(Screen.width * 0.2f));
				GUILayout.Space(height);
				GUILayout.Label("Photon Server Port:");
				int port;
				// Text that does not parse as an integer leaves the port unchanged, e.g. "50a" is
				// ignored.
				if (int.TryParse(GUILayout.TextField(PhotonNetwork.PhotonServerSettings.ServerPort.ToString(), GUILayout.Width(Screen.width * 0.2f)), out port))
				{
					PhotonNetwork.PhotonServerSettings.ServerPort = port;
				}
				GUILayout.Space(height);
				if (GUILayout.Button("Apply", GUILayout.Width(height * 2f), GUILayout.Height(height)))
				{
					PlayerPrefs.DeleteAll();
					SceneChangeManager.Instance.LoadOutGame(true);
				}
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
			}
		}
		else if (selectType == 4)
		{
			GUILayout.Space(height);
			GUILayout.BeginVertical();
			GUILayout.EndVertical();
		}
		else if (selectType == 5 && ServerNetworkManager.Instance.HeroList != null && ServerNetworkManager.Instance.HeroList.Count > 0)
		{
			GUILayout.Space(height);
			// The grid is built on the first frame and drawn from the next one. It is not rebuilt
			// if the hero list changes later.
			if (selectHeroGrid == null)
			{
				selectHeroGrid = new GUIContent[ServerNetworkManager.Instance.HeroList.Count];
				for (int i = 0; i < ServerNetworkManager.Instance.HeroList.Count; i++)
				{
					// The thumbnail path pads skinID to three digits, e.g. skin 7 loads
					// "Thumbs/thumb_007_01".
					Sprite sprite = Resources.Load<Sprite>("Thumbs/thumb_" + ServerNetworkManager.Instance.HeroList[i].skinID.ToString("D3") + "_01");
					selectHeroGrid[i] = new GUIContent(LanguageManager.Instance.GetTextValue("Hero." + ServerNetworkManager.Instance.HeroList[i].heroID), sprite.texture);
				}
				// Starts the grid on the hero that is currently selected.
				selectHero = ServerNetworkManager.Instance.HeroList.FindIndex((HeroModel h) => h.heroID == ServerNetworkManager.Instance.SelectedHero.heroID);
			}
			else
			{
				scrollPos = GUILayout.BeginScrollView(scrollPos, false, true);
				selectHero = GUILayout.SelectionGrid(selectHero, selectHeroGrid, 5, contentStyle);
				GUILayout.EndScrollView();
				// Runs on every frame the tab is drawn; SelectHero acts only when the index points
				// at a different hero.
				SelectHero(ServerNetworkManager.Instance.HeroList[selectHero]);
			}
		}
		GUILayout.FlexibleSpace();
		GUILayout.Space(height);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Close", GUILayout.Height(height)))
		{
			// Closing also resets the click counter, so reopening through OnClickSwitch takes ten
			// more calls.
			showlog = false;
			clickAmount = 0;
		}
		GUILayout.Space(10f);
		if (GUILayout.Button("Test Channel URL", GUILayout.Height(height)))
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				UnityEngine.Object.FindObjectOfType<PageOpen>().OpeniOSReview();
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				UnityEngine.Object.FindObjectOfType<PageOpen>().OpenAndroid();
			}
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

	/// <summary>
	/// Sets the label colour as a side effect: white, yellow or red for tabs 0–2. Any other value
	/// maps to Assert, which has no list.
	/// </summary>
	private LogType GetLogType(int _value)
	{
		switch (_value)
		{
		case 0:
			style.normal.textColor = Color.white;
			return LogType.Log;
		case 1:
			style.normal.textColor = Color.yellow;
			return LogType.Warning;
		case 2:
			style.normal.textColor = Color.red;
			return LogType.Error;
		default:
			return LogType.Assert;
		}
	}

	private List<string> GetTargetList(LogType _type)
	{
		if (_type == LogType.Log)
		{
			return normal;
		}
		if (_type == LogType.Warning)
		{
			return warning;
		}
		// Exceptions share the error list.
		if (_type == LogType.Error || _type == LogType.Exception)
		{
			return error;
		}
		return null;
	}

	/// <summary>
	/// Values 0, 1 and 2 select fixed endpoint pairs; any other value uses the two custom text
	/// fields exactly as typed.
	/// </summary>
	private void SetServerConfig(int _serverType)
	{
		if (_serverType == 0)
		{
			WebRequestManager.apiUrl = "https://api.citywatch.example:9981/";
			WebRequestManager.loginUrl = "https://login.citywatch.example:9981/";
		}
		else if (_serverType == 1)
		{
			WebRequestManager.apiUrl = "http://172.16.11.80:8080/";
			WebRequestManager.loginUrl = "http://172.16.11.80:8080/";
		}
		else if (_serverType == 2)
		{
			WebRequestManager.apiUrl = "https://beta.citywatch.example/";
			WebRequestManager.loginUrl = "https://beta.citywatch.example/";
		}
		else
		{
			WebRequestManager.apiUrl = customAPIUrl;
			WebRequestManager.loginUrl = customLoginUrl;
		}
	}

	private void SelectHero(HeroModel _selectedHero)
	{
		// Only a change of hero ID marks the hero as possessed, makes it the selected hero and
		// refreshes the outgame main view.
		if (ServerNetworkManager.Instance.SelectedHero.heroID != _selectedHero.heroID)
		{
			_selectedHero.isPossessed = true;
			ServerNetworkManager.Instance.SelectedHero = _selectedHero;
			UnityEngine.Object.FindObjectOfType<UIViewOutgameMain>().Refresh();
		}
	}

	public static void LogNormal(string _log)
	{
	}
}
