// Stand-in for the engine's Assertions: a failed check throws AssertionException.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {

        /// <summary>
        /// Unlike Unity, which by default logs a failed assertion as an error, this stub always
        /// throws.
        /// </summary>
        static void Fail(string message, string userMessage)
        {
            throw new AssertionException(message, userMessage);
        }
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
    }
}
