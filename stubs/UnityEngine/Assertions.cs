// Stand-in for UnityEngine.Assertions (Unity's assertion module): the project only imports the namespace and calls nothing in it.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(message) { }
    }
}
