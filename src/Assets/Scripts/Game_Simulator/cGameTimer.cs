/*
 * Keeps a match clock in seconds, advanced by real frame time multiplied by m_TimeAcceleration and
 * capped at 90 minutes, and writes it as MM:SS to a TextMeshPro label. With the default 100, the
 * full 5400 game seconds pass in 54 real seconds.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

public class cGameTimer : MonoBehaviour
{ 
    public TextMeshProUGUI m_TimerText;

    public float m_TimeAcceleration = 100.0f;

    private float m_Time;    

    private StringBuilder m_sb = new StringBuilder();

    public float GetTimeAcceleration()
    {
        return m_TimeAcceleration;
    }

    public int GetTime()
    {
        return (int)m_Time;
    }

    public string GetTimeAsString()
    {
        if (m_TimerText != null)
        {
            // Returns the label's current text, which SetTime keeps in step with m_Time.
            return m_TimerText.text;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns false once the clock reaches the 5400-second cap, and on every later call.
    /// </summary>
    public bool UpdateTime()
    { 
        m_Time += Time.deltaTime * m_TimeAcceleration;

        if (m_Time > (90f * 60f))
        {
            m_Time = (90f * 60f);
        }

        SetTime();

        if (m_Time >= (90f * 60f))
        {
            return false;
        }
        return true;
    }

    public void Reset()
    {
        m_Time = 0.0f;

        SetTime();
    }

    public void SetHalftime()
    {
        m_Time = ((90.0f * 60.0f) / 2.0f);

        SetTime();
    }

    private void SetTime()
    {
        m_sb.Remove(0, m_sb.Length);

        // For example, 2730.4 s gives 45 minutes and 30 seconds, and "D2" pads each part to two
        // digits, giving "45:30". The cap shows as "90:00".
        int mins = Mathf.FloorToInt(m_Time / 60);
        int seconds = Mathf.FloorToInt(m_Time % 60);
        
        m_sb.Append(mins.ToString("D" + 2));
        m_sb.Append(":");
        m_sb.Append(seconds.ToString("D" + 2));

        if (m_TimerText != null)
        {
            m_TimerText.text = m_sb.ToString();
        }
    }
}
