/*
 * Untyped face of a dynamic property, letting controls and rules read, set, commit and reset
 * values without knowing the value type. It also keeps a list of callbacks that receive each new
 * value.
 */
using System;
using System.Collections.Generic;
using WPF.Base;

namespace UI.Core.Factory.DynamicProperties
{
    public abstract class DynamicPropertyBase : Model
    {
        private readonly List<Action<object>> _dependencies = new List<Action<object>>();

        public int Id { get; set; }

        public bool IsReadonly { get; set; }

        public string ParameterGroupName { get; set; }

        public abstract bool WasModified { get; }

        public abstract object GetValue();

        public abstract void UpdateValue(object value);

        public abstract void Commit();

        public abstract void ResetToDefault();

        public abstract void ResetToDefault(object defaultValue);

        /// <summary>
        /// Updating before Commit makes the new value the committed one, so WasModified reads false
        /// afterwards.
        /// </summary>
        public void CommitValue(object value)
        {
            UpdateValue(value);
            Commit();
        }

        public void AddDependency(Action<object> dependency)
        {
            _dependencies.Add(dependency);
        }

        protected void NotifyDependencies(object value)
        {
            // Callbacks run in the order they were added; one that throws stops the rest.
            _dependencies.ForEach(dependency => dependency(value));
        }
    }
}
