// Stand-in for Configuration.Generator (outside library): makes the action a rule runs when its target changes.
// The dependent is the project's property object, which this library cannot name.
using System;
using Configuration.Generator.Shared.XmlModels;

namespace Configuration.Generator.Shared.Adapters.Interfaces
{
    public interface IRuleDependencyCreator
    {
        Action<object> Create(string value, RuleDependency dependency, object dependent);
    }
}
