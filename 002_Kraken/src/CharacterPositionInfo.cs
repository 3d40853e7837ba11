/*
 * Holds a 2D position and its signed length along a given direction; Update copies both values
 * from another instance.
 */
using UnityEngine;

public class CharacterPositionInfo 
{
	public Vector2 position;
	public float projection;

	public CharacterPositionInfo(Vector2 pos, Vector2 dir)
	{
		position = pos;		
		Vector2 projectV = Vector3.Project(pos, dir);
		
		// The length is negative when the projection points against dir on either axis.
		if(Mathf.Sign(dir.x) == Mathf.Sign(projectV.x) && Mathf.Sign(dir.y) == Mathf.Sign(projectV.y))
			projection = projectV.magnitude;
		else
			projection = -projectV.magnitude;
	}

	public void Update(CharacterPositionInfo newVal)
	{
		position = newVal.position;
		projection = newVal.projection;
	}
}
