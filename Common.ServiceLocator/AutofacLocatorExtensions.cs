using Autofac;

namespace Common.ServiceLocator
{
    public static class AutofacLocatorExtensions
    {
        /// <summary>
        /// AutofacLocator.Current.Resolve&lt;T&gt;() for callers that don't import Autofac
        /// </summary>
        public static T Resolve<T>(this IContainer container)
        {
            return ResolutionExtensions.Resolve<T>(container);
        }
    }
}
