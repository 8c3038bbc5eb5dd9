using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Looks up whether an animator declares a parameter, by name, and hands back its hash. A name
/// found once on an animator is remembered; one not found is looked up again next time.
/// </summary>
public class AnimatorParameterWrapper
{
    private readonly Dictionary<Animator, HashSet<string>> found = new Dictionary<Animator, HashSet<string>>();

    public bool TryGetAnimatorParam(Animator animator, string name, out int hash)
    {
        hash = string.IsNullOrEmpty(name) ? 0 : Animator.StringToHash(name);
        if (animator == null || string.IsNullOrEmpty(name))
            return false;

        if (!found.TryGetValue(animator, out var names))
        {
            names = new HashSet<string>();
            found.Add(animator, names);
        }

        if (names.Contains(name))
            return true;

        foreach (var parameter in animator.parameters)
        {
            if (parameter.nameHash == hash)
            {
                names.Add(name);
                return true;
            }
        }

        return false;
    }
}
