using System;
using UnityEngine;

/// <summary>
/// A scene object that lends its Unity messages and coroutines to code that is not a MonoBehaviour.
/// </summary>
public class MonoBehaviourProxy : MonoBehaviour
{
	private static MonoBehaviourProxy instance;

	public event Action UpdateEvent;
	public event Action LateUpdateEvent;
	public event Action ApplicationPauseEvent;
	public event Action ApplicationResumeEvent;

	public static MonoBehaviourProxy Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("MonoBehaviourProxy");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<MonoBehaviourProxy>();
			}
			return instance;
		}
	}

	private void Update()
	{
		if (UpdateEvent != null)
		{
			UpdateEvent();
		}
	}

	private void LateUpdate()
	{
		if (LateUpdateEvent != null)
		{
			LateUpdateEvent();
		}
	}

	private void OnApplicationPause(bool paused)
	{
		Action handler = paused ? ApplicationPauseEvent : ApplicationResumeEvent;
		if (handler != null)
		{
			handler();
		}
	}
}
