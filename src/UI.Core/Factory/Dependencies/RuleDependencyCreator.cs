/*
 * Builds the callback for one rule dependency. When the watched value, turned into invariant text,
 * equals the rule's value exactly, the dependent property is set to the given value; for example,
 * rule value "1" matches int 1 but not "01". The dependent is cast when Create runs, so a
 * non-property dependent throws there.
 */
using System;
using Configuration.Generator.Shared.Adapters.Interfaces;
using Configuration.Generator.Shared.XmlModels;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Types;

namespace UI.Core.Factory.Dependencies
{
    public sealed class RuleDependencyCreator : IRuleDependencyCreator
    {
        public Action<object> Create(string value, RuleDependency dependency, object dependent)
        {
            var property = (DynamicPropertyBase)dependent;
            return targetValue =>
            {
                if (string.Equals(TypeConverterToString.ConvertValue(targetValue), dependency.Value, StringComparison.Ordinal))
                {
                    property.UpdateValue(value);
                }
            };
        }
    }
}
