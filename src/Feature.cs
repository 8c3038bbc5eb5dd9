/*
 * Feature subclasses the Entitas Systems class; both constructors have empty bodies.
 */
using Entitas;

public class Feature : Systems
{
    public Feature(string name)
    {
    }

    public Feature()
    {
    }
}
