/*
 * Maps each interface type to a factory delegate, so every GetInstance call builds a new object,
 * including a log-in list handler assembled from its own validator and parser.
 */
using System;
using System.Collections.Generic;
using Configuration.Generator.Shared.Adapters.Interfaces;
using UI.Core.Communication.ResponseHandlers;
using UI.Core.Communication.ResponseParsers;
using UI.Core.Communication.ResponseValidators;
using UI.Core.Factory.Dependencies;
using UI.Core.Services;

namespace UI.Core
{
    /// <summary>
    /// Hands out the implementations the library registers for its own interfaces.
    /// </summary>
    public static class ResourceLocator
    {
        private static readonly Dictionary<Type, Func<object>> Factories = new Dictionary<Type, Func<object>>
        {
            { typeof(ILogInListResponseHandler), () => new LogInListResponseHandler(new LogInListResponseValidator(), new LogInListResponseParser()) },
            { typeof(IRuleDependencyCreator), () => new RuleDependencyCreator() },
            { typeof(IProcessService), () => new ProcessService() },
        };

        /// <summary>
        /// Asking for an unregistered type throws KeyNotFoundException from the dictionary lookup,
        /// and the cast relies on each factory returning the type its key names.
        /// </summary>
        public static T GetInstance<T>() => (T)Factories[typeof(T)]();
    }
}
