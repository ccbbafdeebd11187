/*
 * Animates the vertex heights of a mesh. Each vertex gets a random limit from range at start, and
 * every frame its y ping-pongs between 0 and that limit. Vertices with larger limits rise higher
 * and take longer per cycle.
 */
using UnityEngine;

public class WaterAnimka : MonoBehaviour
{
    public Vector2 range = new Vector2(.1f, 1);
    public float speed = 1f;
    float[] randomTimes;

    Mesh mesh;
    void Start()
    {
        mesh = GetComponent<MeshFilter>().mesh;
        int i = 0;

        // Sized from the mesh at start, so Update relies on the vertex count never changing.
        randomTimes = new float[mesh.vertices.Length];
        for (; i < mesh.vertices.Length; i++)
        {
            randomTimes[i] = Random.Range(range.x, range.y);
        }
    }
    void Update()
    {
        mesh = GetComponent<MeshFilter>().mesh;
        var vertices = mesh.vertices;
        for (var i = 0; i < vertices.Length; i++)
        {
            vertices[i].y = 1f;
            vertices[i].y *= Mathf.PingPong(Time.time * speed, randomTimes[i]);
        }
        mesh.vertices = vertices;
    }
}
