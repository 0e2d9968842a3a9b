/*
 * Converts this object's mesh, or its box, sphere or capsule collider, into NavMeshBuildSource
 * entries tagged with the inspector area and appends them to a list the caller owns. Each entry
 * keeps the local center, scale and rotation it was built with, so UpdateTransform can rebuild its
 * world matrix later from the object's current transform. For a sphere collider on the light area,
 * it does not add one sphere. It adds two sets of rotated modifier boxes instead, and the outer,
 * wider set is tagged with the light-area extension. The cylinder and cube primitive meshes are
 * created on first use and cached in static fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using pellavel;
using pellavel.unity;

namespace rpg
{
	/**
	 * Helper class to create navmesh with locally blocked and localy cleared areas
	 */
	public class NavMeshSource : MonoBehaviour
	{
		/// <summary>
		/// One build source, plus the object-space placement that UpdateTransform combines with the
		/// object's world matrix.
		/// </summary>
		public class Data
		{
			public NavMeshBuildSource buildSource;
			public Vector3 localCenter;
			public Vector3 localScale;
			public Quaternion localRotation;
		}

		/*inspector fields*/
		[SerializeField]
		private NavMeshAreas.Area _Area;

		/// <summary>
		/// Shared by every instance and created on first request by GetCylinderMesh and GetBoxMesh.
		/// </summary>
		private static Mesh m_cylinderMesh;
		private static Mesh m_boxMesh;

		private const float LIGHT_AREA_SIZE_EXTENT = 1f;
		private const float HELPER_HEIGHT = 0.05f;

		// ----------------------------------------------------------------
		public NavMeshAreas.Area area{get{return _Area;}}
		/// <summary>
		/// Converted on each read, so every new entry takes the area currently set in the
		/// inspector.
		/// </summary>
		public int areaIndex{get{return NavMeshAreas.ToAreaIndex(_Area);}}

		// ----------------------------------------------------------------
		public bool CreateNavMeshBuildSource(List<Data> datas)
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			// The mesh path wins. A missing or unreadable mesh returns false here and falls
			// through to the collider path. The mesh gets zero offset and unit scale, so the
			// object's own transform alone places it.
			if(mf && AddMesh(mf.sharedMesh, Vector3.zero, Vector3.one, datas, mf.gameObject))
			{
				return true;
			}
		
			Collider c = GetComponent<Collider>();
			if(c)
			{
				// Returns false if the object has no collider that AddCollider handles, and
				// nothing is appended.
				return AddCollider(c, datas);
			}
			return false;
		}

		// ----------------------------------------------------------------
		public void UpdateTransform(Data data)
		{
			// The local TRS is applied first and then the object's matrix. For example, an object
			// at (10,0,0) with scale 2 and a local center of (1,0,0) puts the source at (12,0,0).
			data.buildSource.transform = transform.localToWorldMatrix * Matrix4x4.TRS(data.localCenter, data.localRotation, data.localScale);
		}

		// ----------------------------------------------------------------
		private bool AddMesh(Mesh mesh, Vector3 localCenter, Vector3 localScale, List<Data> datas, GameObject go)
		{
			if (!mesh)
			{
				return false; //-V607
			}
		
			// An unreadable mesh is logged and rejected, which lets CreateNavMeshBuildSource try
			// the collider instead.
			if (!mesh.isReadable)
			{
				LOG.Warning("NavMeshSource: mesh:" + mesh.GetFullObjectPathName() + " is not readable. object name=" + go.name);
				return false;
			}
		
			Data data = new Data();
			data.buildSource.area = areaIndex;
			data.buildSource.shape = NavMeshBuildSourceShape.Mesh;
			data.buildSource.sourceObject = mesh;
		
			data.localCenter = localCenter;
			data.localScale = localScale;
			data.localRotation = Quaternion.identity;

			UpdateTransform(data);
			datas.Add(data);
		
			return true;
		}

		// ----------------------------------------------------------------
		private bool AddBoxCollider(BoxCollider box,  List<Data> datas)
		{
			Data data = new Data();
			data.buildSource.area = areaIndex;
			data.buildSource.shape = NavMeshBuildSourceShape.Box;
			// The size stays in the collider's local units, and the object's scale is applied
			// through the transform.
			data.buildSource.size = box.size;
		
			data.localCenter = box.center;
			data.localScale = Vector3.one;
			data.localRotation = Quaternion.identity;

			UpdateTransform(data);
			datas.Add(data);
		
			return true;
		}

		// ----------------------------------------------------------------
		private void AddModifierBox(Vector3 center, Vector3 size,
            float yAngle,
			List<Data> datas)
		{
			Data data = new Data();
			data.localRotation = Quaternion.AngleAxis(yAngle, Vector3.up);
			data.buildSource.area = areaIndex;
			data.buildSource.shape = NavMeshBuildSourceShape.ModifierBox;
			data.buildSource.size = size;
			
			data.localCenter = center;
			data.localScale = Vector3.one;
			data.localRotation = Quaternion.AngleAxis(yAngle, Vector3.up);
			UpdateTransform(data);
			datas.Add(data);
		}

		// ----------------------------------------------------------------
		private bool AddCapsuleCollider(CapsuleCollider capsule,  List<Data> datas)
		{
			Data data = new Data();
			data.buildSource.area = areaIndex;
			data.buildSource.shape = NavMeshBuildSourceShape.Capsule;
			// A capsule source reads x as the diameter and y as the height. Here z is left at
			// zero.
			data.buildSource.size = new Vector3(capsule.radius * 2, capsule.height, 0);
		
			data.localCenter = capsule.center;
			data.localScale = Vector3.one;
			data.localRotation = Quaternion.identity;
			UpdateTransform(data);
			datas.Add(data);

			return true;
		}
		// ----------------------------------------------------------------
		private bool AddSphereCollider(SphereCollider sphere, List<Data> datas)
		{
			Data data = new Data();
			data.buildSource.area = areaIndex;
			data.buildSource.shape = NavMeshBuildSourceShape.Sphere;
			// Sphere source takes the diameter in x only.
			data.buildSource.size = new Vector3(sphere.radius * 2f, 0f, 0f);
		
			data.localCenter = sphere.center;
			data.localScale = Vector3.one;
			data.localRotation = Quaternion.identity;
			UpdateTransform(data);
			datas.Add(data);
		
			return true;
		}

		// ----------------------------------------------------------------
		private bool AddCollider(Collider c, List<Data> datas)
		{
			// This is checked on the collider's GameObject, so a box takes precedence over a
			// sphere or capsule on the same object.
			BoxCollider box = c.GetComponent<BoxCollider>();
			if(box)
			{
				return AddBoxCollider(box, datas);
			}
		
			Vector3 center;
			Vector3 size;
			// Only spheres on the light area take the modifier-box route. Capsules and spheres on
			// other areas add one plain source.
			bool isLight = (area == NavMeshAreas.Area.LightArea);
			SphereCollider sphere = c.GetComponent<SphereCollider>();
			if(sphere)
			{
				if(!isLight)
				{
					return AddSphereCollider(sphere, datas);
				}
				
				center = sphere.center;
				var sz = sphere.radius * 2f;
				size = new Vector3(sz, sz, sz);
			}
			else
			{
				CapsuleCollider capsule = c.GetComponent<CapsuleCollider>();
				if(!capsule)
				{
					return false;
				}
				return AddCapsuleCollider(capsule, datas);
			}

			// The sphere's diameter is divided by 1.4 to get a cube side. For example, radius 2
			// gives diameter 4, which gives a side of about 2.86.
			var s = size.x / 1.4f;
			size = new Vector3(s, s, s);
			const int STEPS = 16;
			// 90 / 16 = 5.625 degrees, so the boxes turn about Y through 0, 5.625 … 84.375
			// degrees.
			const float ANGLE_STEP = 90f / STEPS;
			for(int i = 0; i < STEPS; ++i)
			{
				AddModifierBox(center,
											 size,
											 ANGLE_STEP * i,
											 datas);
			}

			// Only x and z grow, by 1 each, so the outer ring is wider but keeps the same height.
			size.x += LIGHT_AREA_SIZE_EXTENT;
			size.z += LIGHT_AREA_SIZE_EXTENT;
			for(int i = 0; i < STEPS; ++i)
			{
				AddModifierBox(center,
											 size,
											 ANGLE_STEP * i,
											 datas);
				var d = datas[datas.Count - 1];
				// AddModifierBox has just appended this entry with the component's area, so only
				// that last entry is retagged.
				d.buildSource.area = NavMeshAreas.lightAreaExtension;
				datas[datas.Count - 1] = d;
			}

			return true;
		}

		// ----------------------------------------------------------------
		private Mesh GetCylinderMesh()
		{
			// A temporary primitive is created, its shared mesh is kept, and the GameObject itself
			// is discarded.
			if(!m_cylinderMesh)
			{
				GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);

				m_cylinderMesh = go.GetComponent<MeshFilter>().sharedMesh;
				go.Destroy(0f);
			}
			return m_cylinderMesh;
		}
		// ----------------------------------------------------------------
		private Mesh GetBoxMesh()
		{
			if(!m_boxMesh)
			{
				GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);

				m_boxMesh = go.GetComponent<MeshFilter>().sharedMesh;
				go.Destroy(0f);
			}
			return m_boxMesh;
		}
	}
}
