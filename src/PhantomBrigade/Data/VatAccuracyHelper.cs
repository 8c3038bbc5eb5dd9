/*
 * Declares VatAccuracyHelper as a class with no members of its own.
 */
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace PhantomBrigade.Data
{
    public class VatAccuracyHelper
    {

    }
}
