/*
 * Abstract Unity component base; concrete subclasses must implement parameterless Play and Stop
 * methods.
 */
using UnityEngine;

public abstract class AbstractMusicStateController : MonoBehaviour
{
    public abstract void Play();

    public abstract void Stop();
}
