/*
 * Every half second of real time, shows the Photon ping in the attached Text, formatted by a
 * localized string and coloured by range.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class PingFPS : MonoBehaviour
{
	private const float fpsMeasurePeriod = 0.5f;

	private int m_FpsAccumulator;

	private float m_FpsNextPeriod;

	private int m_CurrentFps;

	private const string display = "{0}fps\n{1}ms";

	private Text m_Text;

	private string pingLocalization = string.Empty;

	private void Start()
	{
		m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
		m_Text = GetComponent<Text>();
		pingLocalization = LanguageManager.Instance.GetTextValue("UI.Ingame.pingnum");
	}

	private void Update()
	{
		m_FpsAccumulator++;
		if (Time.realtimeSinceStartup > m_FpsNextPeriod)
		{
			m_CurrentFps = (int)(m_FpsAccumulator / fpsMeasurePeriod);
			m_FpsAccumulator = 0;
			// Advancing from the previous deadline rather than the current time keeps the periods
			// from drifting.
			m_FpsNextPeriod += fpsMeasurePeriod;
			m_Text.color = GetPingColor(PhotonNetwork.GetPing());
			m_Text.text = string.Format(pingLocalization, PhotonNetwork.GetPing());
		}
	}

	/// <summary>
	/// Under 300 is green, 300–599 is yellow, and 600 or more is red; e.g. 450 is yellow.
	/// </summary>
	private Color GetPingColor(int _ping)
	{
		if (_ping < 300)
		{
			return Color.green;
		}
		if (_ping < 600)
		{
			return Color.yellow;
		}
		return Color.red;
	}
}
