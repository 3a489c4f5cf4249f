/*
 * Drives a single float, "_GoalMissed", on the spinner's renderer through a MaterialPropertyBlock,
 * so the shader reads the spinner's position from this value. MoveBy nudges the value directly,
 * while MoveToGoal and MoveToMissed are meant to be called once per frame until they return true,
 * easing the value onto a target picked by the parity of its whole part. Reset restores the start
 * value and must run before another eased move, because a finished move leaves its lerp state in
 * place.
 */
using UnityEngine;

public class cGameSimulationEnemySpinner : MonoBehaviour
{
    public Animation m_Animation;
    public MeshRenderer m_SpinnerRenderer;
    
    private MaterialPropertyBlock m_MaterialPropertyBlock;

    private float m_Timer;
    /// <summary>
    /// Starts at 0.5 and is set back to 0.5 by Reset.
    /// </summary>
    private float m_GoalMissedProperty = 0.5f;
    private float m_FinalPosition;
    private float m_LerpFrom;

    private bool m_Lerping = false;

    void Awake()
    {
        m_MaterialPropertyBlock = new MaterialPropertyBlock();
        Reset();
    }
    
    /// <summary>
    /// Clearing m_Lerping and m_Timer here is what lets the next move pick a fresh target. Without
    /// it, a finished move keeps returning true straight away.
    /// </summary>
    public void Reset()
    {
        m_Lerping = false;
        m_GoalMissedProperty = 0.5f;
        SetProperties();

        m_Timer = 0.0f;

        if (m_Animation != null)
        {
            m_Animation.Stop();
            m_Animation.enabled = false;
        }
    }

    /// <summary>
    /// Moves the value by exactly the amount given, with no easing and no bound.
    /// </summary>
    public void MoveBy(float moveBy)
    {
        m_GoalMissedProperty += moveBy;
        SetProperties();
    }

    public bool MoveToGoal()
    {
        if (m_Lerping == false)
        {
            // The target is always a whole number, even for goal and odd for missed. For example,
            // 0.5 floors to 0, which is even, so the target is 2 here and 3 in MoveToMissed. A
            // value of 1.3 floors to 1, which is odd, so the target is 4 here and 3 there.
            int currentRotation = Mathf.FloorToInt(m_GoalMissedProperty);
            if (currentRotation % 2 == 0)
            {
                m_FinalPosition = currentRotation + 2;
            }
            else
            {
                m_FinalPosition = currentRotation + 3;
            }

            m_LerpFrom = m_GoalMissedProperty;

            m_Lerping = true;
        }

        // Doubling deltaTime makes the ease finish about half a second after it starts.
        m_Timer += Time.deltaTime * 2.0f;
        if (m_Timer > 1.0f)
        {
            // Snaps exactly onto the target, so any frame overshoot past 1 is not carried into the
            // value.
            m_GoalMissedProperty = m_FinalPosition;
            SetProperties();

            if (m_Animation != null)
            {
                m_Animation.enabled = true;
                m_Animation.Play();
            }

            return true;
        }

        // Interpolates from the value captured at the start, not from the current one, so the ease
        // is linear over the whole half second.
        m_GoalMissedProperty = Mathf.Lerp(m_LerpFrom, m_FinalPosition, m_Timer);
        SetProperties();

        return false;
    }

    public bool MoveToMissed()
    {
        if (m_Lerping == false)
        {
            int currentRotation = Mathf.FloorToInt(m_GoalMissedProperty);
            if (currentRotation % 2 == 0)
            {
                m_FinalPosition = currentRotation + 3;
            }
            else
            {
                m_FinalPosition = currentRotation + 2;
            }

            m_LerpFrom = m_GoalMissedProperty;

            m_Lerping = true;
        }

        m_Timer += Time.deltaTime * 2.0f;
        if (m_Timer > 1.0f)
        {
            m_GoalMissedProperty = m_FinalPosition;
            SetProperties();
            return true;
        }

        m_GoalMissedProperty = Mathf.Lerp(m_LerpFrom, m_FinalPosition, m_Timer);
        SetProperties();

        return false;
    }

    /// <summary>
    /// Does nothing before Awake has made the block or while no renderer is assigned.
    /// </summary>
    private void SetProperties()
    {
        if (m_MaterialPropertyBlock != null && m_SpinnerRenderer != null)
        {
            m_MaterialPropertyBlock.SetFloat("_GoalMissed", m_GoalMissedProperty);
            m_SpinnerRenderer.SetPropertyBlock(m_MaterialPropertyBlock);
        }
    }
}
