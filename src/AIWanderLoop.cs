/*
 * Holds an ordered, closed loop of patrol points for bots to walk. A caller finds the node closest
 * to a position, then steps forward or backward around the ring, with the last node wrapping to
 * the first and back. In the editor, a selected loop is drawn along navigation-mesh paths between
 * neighbouring nodes.
 */
using UnityEngine;
using UnityEngine.AI;

public class AIWanderLoop : MonoBehaviour 
{
	[SerializeField] public Transform[] nodes;

	/// <summary>
	/// Squared distances rank the same as real ones without a square root. An empty array returns
	/// null.
	/// </summary>
	public Transform NearestNode(Vector3 toPoint)
	{
		float nearestDist = Mathf.Infinity;
		float dist;
		Transform nearestNode = null;
		
		for(int i = 0; i < nodes.Length; i++)
		{
			dist = Vector3.SqrMagnitude(nodes[i].position - toPoint);
			if(dist < nearestDist)
			{
				nearestNode = nodes[i];
				nearestDist = dist;
			}
		}
		
		return nearestNode;
	}
	
	/// <summary>
	/// Returns null if fromNode is not in the array; with duplicate entries the first match
	/// decides.
	/// </summary>
	public Transform NextNode(Transform fromNode)
	{
		for(int i = 0; i < nodes.Length; i++)
		{
			if(nodes[i] == fromNode)
			{
				if(i + 1 < nodes.Length)
					return nodes[i + 1];
				else
					return nodes[0];
			}
		}
		
		return null;
	}
	
	public Transform PreviousNode(Transform fromNode)
	{
		for(int i = 0; i < nodes.Length; i++)
		{
			if(nodes[i] == fromNode)
			{
				if(i - 1 >= 0)
					return nodes[i - 1];
				else
					return nodes[nodes.Length - 1];
			}
		}
		
		return null;
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		for(int i = 0; i < nodes.Length; i++)
		{
			Gizmos.DrawSphere(nodes[i].position, 0.2f);
		}
		
		NavMeshPath path = new NavMeshPath();
		for(int i = 0; i < nodes.Length - 1; i++)
		{
			NavMesh.CalculatePath(nodes[i].position, nodes[i + 1].position, NavMesh.AllAreas, path);
			for(int j = 0; j < path.corners.Length - 1; j++)
			{
				Gizmos.color = Color.Lerp(Color.green, Color.blue, (float)i / (float)nodes.Length);
				Gizmos.DrawLine(path.corners[j], path.corners[j + 1]);
			}
		}
		
		// The closing leg, from the last node back to the first, is drawn in blue.
		if(nodes.Length > 1)
		{
			NavMesh.CalculatePath(nodes[nodes.Length - 1].position, nodes[0].position, NavMesh.AllAreas, path);
			for(int i = 0; i < path.corners.Length - 1; i++)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawLine(path.corners[i], path.corners[i + 1]);
			}
		}
	}
}
