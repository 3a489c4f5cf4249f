/*
 * Exposes a public OpenGameCenter method whose body is empty, so calling it does nothing.
 */
using UnityEngine;
namespace ElneRex.ZendeNor
{
	public class cOpenGameCenter : MonoBehaviour 
	{
		public void	OpenGameCenter()
		{
		}	
	}
}
