/*
 * Declares an empty internal class Compile in the Unity editor namespace.
 */
namespace DesperateDevs.CodeGeneration.CodeGenerator.Unity.Editor {
	internal class Compile {
	}
}
