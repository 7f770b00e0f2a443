/*
 * Holds inspector-assigned prefab, sound and music arrays that other components index.
 */
using UnityEngine;

public class PrefabStore : MonoBehaviour {

    public GameObject[] prefabs;
    public AudioClip[] sounds;
    public AudioClip[] music;

}
