/*
 * Holds the single process-wide NativeSocialAgent, starting as a do-nothing agent. Code that needs
 * the real agent queues actions with DoAfterAgentIsSet, and setAgent runs them once when a manager
 * registers.
 */
using System;
using System.Collections.Generic;

namespace ElneRex.ZendeNor
{
	public sealed class cNativeSocial
	{
		static NativeSocialAgent g_Agent = new NoNativeSocialAgent();
		public static NativeSocialAgent Agent{ get{return g_Agent;} }
		
		public static void setAgent(cNativeSocialManager manager)
		{
			NativeSocialAgent newAgent = (NativeSocialAgent)manager;
			
			if(g_Agent != newAgent)
			{
				// The placeholder can be replaced once. A second, different agent throws, while
				// re-registering the same agent is ignored.
				if(!(g_Agent is NoNativeSocialAgent))
				{
					throw new System.ApplicationException("More than 1 attempt to register an agent for native social network operations");
				}
				
				g_Agent = newAgent;
				
				//when an agent is set off we do our waiting list stuff
				foreach(System.Action action in g_WaitingList)
				{
					action();
				}
				// A null list marks that registration has happened, so DoAfterAgentIsSet then runs
				// actions immediately.
				g_WaitingList = null;
			}
		}
		
		static List<Action> g_WaitingList = new List<Action>();
		public static void DoAfterAgentIsSet(Action action)
		{
			if(g_WaitingList == null)
			{
				action();
			}
			else
			{
				g_WaitingList.Add(action);
			}
		}
	}
}
