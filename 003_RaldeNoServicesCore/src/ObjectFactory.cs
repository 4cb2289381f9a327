using System;
using StructureMap;

namespace RaldeNo.Services.Core
{
    /// <summary>
    /// Fábrica estática sobre o Container do StructureMap, que a partir da versão 4 não traz mais
    /// o ObjectFactory.
    /// </summary>
    public static class ObjectFactory
    {
        private static IContainer _container = new Container();

        public static void Initialize(Action<ConfigurationExpression> configure)
        {
            _container = new Container(configure);
        }

        public static T GetInstance<T>()
        {
            return _container.GetInstance<T>();
        }
    }
}
