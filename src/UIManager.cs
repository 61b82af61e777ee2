/*
 * Provides a lazily created singleton that locates the persistent UI canvases and offers
 * name-based lookups of UI components and menus. The private constructor runs on first access to
 * Instance. It finds the "Canvas" object as the window root and the "Canvas-Dynamic" object, whose
 * "DamageLabels" child becomes DamageLabelsRoot, and keeps both across scene loads. Every typed
 * Find helper funnels into one breadth-first search under a given transform, while FindMenu and
 * FindWindowRoot look only at direct children of the window root.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Video;

public class UIManager
{
	public delegate void ClickEvent();

	public delegate void ChangeEvent();

	public delegate void SliderEvent();

	private Camera uiCamera;

	private Transform windowsRoot;

	private static UIManager instance;

	private CanvasScaler canvasScaler;

	public Camera UICamera
	{
		get
		{
			// The camera is searched for by name on each access until it is found, then cached.
			if (uiCamera == null)
			{
				GameObject gameObject = GameObject.Find("UI Camera");
				if (gameObject != null)
				{
					uiCamera = gameObject.GetComponent<Camera>();
				}
			}
			return uiCamera;
		}
	}

	public Transform WindowsRoot => windowsRoot;

	public Transform DamageLabelsRoot { get; private set; }

	public static UIManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new UIManager();
			}
			return instance;
		}
	}

	public float FontScale { get; private set; }

	private UIManager()
	{
		GameObject gameObject = GameObject.Find("Canvas");
		// If either canvas is missing the constructor stops early, leaving windowsRoot or
		// DamageLabelsRoot null; the instance is still cached and not rebuilt.
		if (gameObject == null)
		{
			Debug.Log("Canvas GO not available in hierarchy");
			return;
		}
		windowsRoot = gameObject.transform;
		UnityEngine.Object.DontDestroyOnLoad(windowsRoot.gameObject);
		GameObject gameObject2 = GameObject.Find("Canvas-Dynamic");
		if (gameObject2 == null)
		{
			Debug.Log("Dynamic Canvas GO not available in hierarchy");
			return;
		}
		UnityEngine.Object.DontDestroyOnLoad(gameObject2);
		DamageLabelsRoot = gameObject2.transform.Find("DamageLabels");
	}

	public float ScreenScalePercentage()
	{
		if (canvasScaler == null)
		{
			canvasScaler = UnityEngine.Object.FindObjectOfType<CanvasScaler>();
		}
		// Returns screen height relative to the canvas reference height, falling back to 720 when
		// no CanvasScaler exists; e.g. 1080 pixels against 720 gives 1.5.
		float num = 720f;
		if (canvasScaler != null)
		{
			num = canvasScaler.referenceResolution.y;
		}
		return (float)Screen.height / num;
	}

	public void EnableUICameraAudioSource(bool enabled)
	{
		if (UICamera != null)
		{
			UICamera.GetComponent<AudioListener>().enabled = enabled;
		}
	}

	public Transform FindWindowRoot(string windowName)
	{
		return windowsRoot.Find(windowName);
	}

	public Button FindButton(Transform root, string buttonName)
	{
		return GetComponentBreadthFirst<Button>(root, buttonName);
	}

	public Text FindText(Transform root, string labelName)
	{
		return GetComponentBreadthFirst<Text>(root, labelName);
	}

	public TextMeshProUGUI FindTextMeshProUGUI(Transform root, string labelName)
	{
		return GetComponentBreadthFirst<TextMeshProUGUI>(root, labelName);
	}

	public Image FindImage(Transform root, string spriteName)
	{
		return GetComponentBreadthFirst<Image>(root, spriteName);
	}

	public RawImage FindRawImage(Transform root, string spriteName)
	{
		return GetComponentBreadthFirst<RawImage>(root, spriteName);
	}

	public Toggle FindToggle(Transform root, string spriteName)
	{
		return GetComponentBreadthFirst<Toggle>(root, spriteName);
	}

	public VideoPlayer FindVideoPlayer(Transform root, string spriteName)
	{
		return GetComponentBreadthFirst<VideoPlayer>(root, spriteName);
	}

	public Slider FindSlider(Transform root, string spriteName)
	{
		return GetComponentBreadthFirst<Slider>(root, spriteName);
	}

	public Dropdown FindDropdown(Transform root, string spriteName)
	{
		return GetComponentBreadthFirst<Dropdown>(root, spriteName);
	}

	public ScrollRect FindScrollRect(Transform root, string spriteName)
	{
		return GetComponentBreadthFirst<ScrollRect>(root, spriteName);
	}

	public InputField FindInputField(Transform root, string buttonName)
	{
		return GetComponentBreadthFirst<InputField>(root, buttonName);
	}

	public T FindUIElement<T>(Transform root, string name) where T : Component
	{
		return GetComponentBreadthFirst<T>(root, name);
	}

	public void AddClickEvent(Button button, UnityAction onClick)
	{
		button.onClick.AddListener(onClick);
	}

	public GameObject ActivateMenu(string name, bool state = true)
	{
		GameObject gameObject = FindMenu(name);
		if (gameObject != null)
		{
			gameObject.SetActive(state);
		}
		return gameObject;
	}

	public GameObject AddUIElement(string prefabPath, string name, string windowRoot, float scale = 1f)
	{
		// The prefab is loaded from Resources by path and parented under the named direct child of
		// the window root; uniform scale is applied afterwards.
		GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load(prefabPath), Vector3.zero, Quaternion.identity) as GameObject;
		gameObject.name = name;
		gameObject.transform.parent = Instance.FindWindowRoot(windowRoot);
		gameObject.transform.localScale = new Vector3(scale, scale, scale);
		return gameObject;
	}

	public Button AddUIButton(string prefabPath, string name, string windowRoot, float scale = 1f)
	{
		return AddUIElement(prefabPath, name, windowRoot, scale).GetComponent<Button>();
	}

	public GameObject FindMenu(string name)
	{
		if (windowsRoot == null)
		{
			return null;
		}
		int childCount = windowsRoot.childCount;
		// Only direct children of the window root are searched; a miss logs a warning and returns
		// null.
		for (int i = 0; i < childCount; i++)
		{
			Transform child = windowsRoot.GetChild(i);
			if (child.name == name)
			{
				return child.gameObject;
			}
		}
		Debug.LogWarning("Could not find menu with name " + name);
		return null;
	}

	/// <summary>
	/// Searches descendants of root level by level, excluding root itself, and returns the first
	/// one named gameObjectName that carries T; a same-named object without T does not stop the
	/// search. E.g. a Button named "Ok" one level down is found before one three levels down.
	/// </summary>
	private T GetComponentBreadthFirst<T>(Transform root, string gameObjectName) where T : Component
	{
		Queue<Transform> queue = new Queue<Transform>();
		queue.Enqueue(root);
		while (queue.Count > 0)
		{
			Transform transform = queue.Dequeue();
			foreach (Transform item in transform)
			{
				if (item.name == gameObjectName)
				{
					T component = item.GetComponent<T>();
					if (component != null)
					{
						return component;
					}
				}
				queue.Enqueue(item);
			}
		}
		return null;
	}
}
