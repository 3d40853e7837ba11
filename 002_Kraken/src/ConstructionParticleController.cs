/*
 * Makes each listed particle system emit from a building's construction mesh, or calls its own
 * Destroy when the building has none.
 */
using UnityEngine;

public class ConstructionParticleController : PoolableObject
{
	public ParticleSystem[] particleSystems;

	public void AttachToBuilding(CityStructureController building)
	{
		MeshRenderer buildingMeshRenderer = building.ConstructionMesh;

		if (buildingMeshRenderer != null)
		{
			Vector3 meshSize = buildingMeshRenderer.bounds.size;

			float meshVolume = meshSize.x * meshSize.y * meshSize.z;

			for (int i = 0; i < particleSystems.Length; ++i)
			{
				ParticleSystem particleSystem = particleSystems[i];
				// ShapeModule is a struct wrapper, so setting fields on this local copy still
				// changes the particle system.
				ParticleSystem.ShapeModule shape = particleSystem.shape;
				
				shape.shapeType = ParticleSystemShapeType.MeshRenderer;
				shape.meshRenderer = buildingMeshRenderer;
			}
		}
		else
		{
			Destroy();
		}
	}
}
