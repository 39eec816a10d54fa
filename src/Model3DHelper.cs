using System.Linq;
using UnityEngine;

/// <summary>
/// Helper methods for cleaning up imported 3D models.
/// </summary>
public static class Model3DHelper
{
    /// <summary>
    /// After instancing the model, the model may have extra transforms that we don't want.
    /// This method should be called after any model import to remove them.
    /// </summary>
    /// <param name="go">The instantiated gltf model.</param>
    public static void AdjustInstantiatedGltfImport(GameObject go)
    {
        // Order matters: AddMeshColliders runs before the pivot centering, so CenterMeshPivot
        // finds that collider and points it at the recentered mesh instead of adding a second one.
        Rechild(go.transform);
        AddMeshColliders(go.transform);
        RemoveAssimpFbxNodes(go.transform);
    }

    /// <summary>
    /// Rechild the chiled of the parent if there is only one.
    /// </summary>
    /// <param name="parent">Where we want to delete the unwanted game object.</param>
    private static void Rechild(Transform parent)
    {
        // Only a single child without a mesh is unwrapped. A lone child that carries geometry is
        // kept.
        if(parent.childCount != 1 || parent.GetChild(0).GetComponent<MeshFilter>() != null)
        {
            return;
        }
        GameObject toDestroy = parent.GetChild(0).gameObject;
        while(toDestroy.transform.childCount > 0)
        {
            // Index 0 every time because each SetParent removes that child from the list. Passing
            // true keeps the child's world pose.
            toDestroy.transform.GetChild(0).SetParent(parent, true);
        }
        // Destroy takes effect at the end of the frame. Until then the emptied object stays under
        // the parent.
        Object.Destroy(toDestroy);
    }

    /// <summary>
    /// Adds colliders to all objects that have meshes on them.
    /// </summary>
    /// <param name="parent">Where in the objects to look for meshes.</param>
    static void AddMeshColliders(Transform parent)
    {
        // Includes the parent itself. With no argument, GetComponentsInChildren skips inactive
        // objects.
        var meshFilters = parent.GetComponentsInChildren<MeshFilter>();
        foreach(var meshFilter in meshFilters)
        {
            var meshCollider = meshFilter.gameObject.AddComponent<MeshCollider>();
            meshCollider.sharedMesh = meshFilter.sharedMesh;
        }
    }
    
    /// <summary>
    /// FBX files from some third party providers include these extra nodes which are not representative of the whole
    /// fbx model. 
    /// </summary>
    /// <param name="node">The node to check if it's a $AssimpFbx$ node.</param>
    private static void RemoveAssimpFbxNodes(Transform node)
    {
        // Every node is centered before its children are visited, so each level is recentered in
        // turn.
        CenterMeshPivot(node);

        // Runs backwards. Children lifted out of an $AssimpFbx$ child are appended at higher
        // indices, so they are not visited a second time.
        for(int i = node.childCount - 1; i >= 0; i--)
        {
            RemoveAssimpFbxNodes(node.GetChild(i));
        }

        if(node.name.Contains("$AssimpFbx$"))
        {
            Transform parent = node.parent;
            while(node.childCount > 0)
            {
                Transform child = node.GetChild(0);

                // Save the child's world transform properties
                Vector3 childWorldPosition = child.position;
                Quaternion childWorldRotation = child.rotation;
                Vector3 childWorldScale = child.lossyScale;

                // The world pose is restored by hand. For scale, child world (2,2,2) under parent
                // lossy (4,1,0.5) gives local (0.5,2,4).
                child.SetParent(parent, false);

                child.position = childWorldPosition;
                child.rotation = childWorldRotation;
                // Adjust the child's local scale so its world scale remains unchanged
                child.localScale = new Vector3(childWorldScale.x / parent.lossyScale.x, childWorldScale.y / parent.lossyScale.y, childWorldScale.z / parent.lossyScale.z);
            }
            // The node is already empty here; its removal is deferred to the end of the frame.
            Object.Destroy(node.gameObject);
        }
    }

    /// <summary>
    /// Takes the transform of the gameobject and centers it to its vertices.
    /// </summary>
    /// <param name="obj">The gameobject that we want to center</param>
    private static void CenterMeshPivot(Transform obj)
    {
        var meshFilter = obj.GetComponent<MeshFilter>();
        // MeshFilter.mesh gives this object its own mesh copy, so editing vertices leaves the
        // shared asset alone.
        if(meshFilter != null && meshFilter.mesh != null)
        {
            // Get the mesh and vertices
            Mesh mesh = meshFilter.mesh;
            Vector3[] vertices = mesh.vertices;

            // Calculate the center of the vertices
            Vector3 center = Vector3.zero;
            foreach(var vertex in vertices)
            {
                center += vertex;
            }
            // The mean of the vertices, not the bounds center. Duplicate vertices weigh more:
            // (0,0,0),(0,0,0),(3,0,0) gives (1,0,0).
            center /= vertices.Length;

            // Offset mesh vertices so pivot is at the center
            for(int i = 0; i < vertices.Length; i++)
            {
                vertices[i] -= center;
            }

            // Update mesh with new vertices and recalculate bounds
            mesh.vertices = vertices;
            mesh.RecalculateBounds();

            // Move the GameObject to keep its visual position the same
            Vector3 worldCenter = obj.TransformPoint(center);
            // TransformPoint uses the transform before the move, so the shifted vertices end up
            // where they were drawn before.
            obj.position = worldCenter;

            // Adjust children's positions
            for(int i = 0; i < obj.childCount; i++)
            {
                Transform child = obj.GetChild(i);
                // Children would follow the moved parent. Subtracting the same world offset keeps
                // them in place.
                child.position += obj.TransformVector(-center);
            }

            var collider = obj.GetComponent<MeshCollider>();
            if(collider == null)
            {
                collider = obj.gameObject.AddComponent<MeshCollider>();
            }
            // Reuses the collider from AddMeshColliders if present, so it matches the recentered
            // vertices.
            collider.sharedMesh = mesh;
        }
    }
}
