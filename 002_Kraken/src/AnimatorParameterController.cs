using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sets animator parameters and remembers them, so an animator that is rebuilt or re-enabled
/// (pooled characters) gets the same values back. Triggers are not remembered.
/// </summary>
public class AnimatorParameterController : MonoBehaviour
{
    private Animator _animator;

    private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
    private readonly Dictionary<string, int> integers = new Dictionary<string, int>();
    private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

    /// <summary>
    /// The animator of this object or of its children.
    /// </summary>
    public Animator animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>(true);
            }
            return _animator;
        }
    }

    private void OnEnable()
    {
        Reapply();
    }

    public void SetBool(string name, bool value)
    {
        bools[name] = value;
        if (animator != null)
        {
            animator.SetBool(name, value);
        }
    }

    public void SetInteger(string name, int value)
    {
        integers[name] = value;
        if (animator != null)
        {
            animator.SetInteger(name, value);
        }
    }

    public void SetFloat(string name, float value)
    {
        floats[name] = value;
        if (animator != null)
        {
            animator.SetFloat(name, value);
        }
    }

    public void SetTrigger(string name)
    {
        if (animator != null)
        {
            animator.SetTrigger(name);
        }
    }

    /// <summary>
    /// Writes every remembered value to the animator again.
    /// </summary>
    public void Reapply()
    {
        if (animator == null)
        {
            return;
        }
        foreach (KeyValuePair<string, bool> pair in bools)
        {
            animator.SetBool(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, int> pair in integers)
        {
            animator.SetInteger(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<string, float> pair in floats)
        {
            animator.SetFloat(pair.Key, pair.Value);
        }
    }
}
