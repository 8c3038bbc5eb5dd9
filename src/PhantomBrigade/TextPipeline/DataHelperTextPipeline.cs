/*
 * Declares an empty MonoBehaviour with no fields and no behaviour of its own.
 */
using System.Security.Cryptography;
using UnityEngine;

using PhantomBrigade.Data;

namespace PhantomBrigade.TextPipeline
{
    public class DataHelperTextPipeline : MonoBehaviour {}
}
