using UnityEngine;

// The match cameras: one for the run, one for the shot; shakes hand on to the camera's cCameraShake.
public class cCameraManager : MonoBehaviour
{
	public enum eCamera
	{
		RUNNING,
		SHOOTING,
		COUNT,
	}

	public Camera[] m_Cameras = new Camera[(int)eCamera.COUNT]; // indexed by eCamera

	[HideInInspector]
	public cCameraShake m_CameraShake;

	void Awake()
	{
		if (cMasterManager.GetInstance() == null)
			return;

		cMasterManager.GetInstance().m_CameraManager = this;
	}

	public void SetCameraType(eCamera type)
	{
		for (int i = 0; i < m_Cameras.Length; ++i)
		{
			if (m_Cameras[i] != null)
				m_Cameras[i].enabled = (i == (int)type);
		}
	}

	public void ShakeCamera(float intensity, float decay)
	{
		if (m_CameraShake != null)
			m_CameraShake.Shake(intensity, decay);
	}
}
