/*
 * Forwards each trigger entry on this collider to the character controller looked up once in
 * Start.
 */
using UnityEngine;

public class cCharacterMainCollider : MonoBehaviour 
{
	private cCharacterController m_CharacterController;

	private void Start()
	{
		m_CharacterController = cMasterManager.GetInstance().m_CharacterManager.m_CharacterController;
	}

	private void OnTriggerEnter( Collider other )
	{
		m_CharacterController.CollisionTriggered( other);
	}
}
