using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ObvaVex.Components.ViewModels
{
    /// <summary>
    /// Shows and hides the views of the view models. The view of <c>XxxViewModel</c> is the <see cref="INavigableView"/>
    /// named <c>XxxView</c> in one of the assemblies added with <c>IoC.Instance.AddCustomAssembly</c> (when there is none,
    /// the view of the nearest base class is used); it is created through IoC and stays tied to its view model until
    /// <see cref="Disappear"/>.
    /// </summary>
    public sealed class Navigator
    {
        private const string ViewModelSuffix = "ViewModel";

        private readonly Dictionary<INavigableViewModel, INavigableView> views = new Dictionary<INavigableViewModel, INavigableView>();
        private readonly Dictionary<Type, Type> viewTypes = new Dictionary<Type, Type>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// The navigator of the application.
        /// </summary>
        public static Navigator Instance { get; } = new Navigator();

        private Navigator()
        {
        }

        /// <summary>
        /// Creates the view model <typeparamref name="T"/> through IoC (an abstract type resolves to its registered
        /// implementation) and gives it <paramref name="id"/> as <see cref="INavigable.BindId"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">IoC cannot create <typeparamref name="T"/>.</exception>
        public T Register<T>(string id) where T : class, INavigableViewModel
        {
            T viewModel = IoC.Instance.Resolve<T>();
            if (viewModel == null)
                throw new InvalidOperationException($"No implementation of {typeof(T).FullName} is registered.");

            viewModel.BindId = id;
            return viewModel;
        }

        /// <summary>
        /// Shows the view of <paramref name="viewModel"/>, creating it the first time. The view's
        /// <see cref="INavigableView.Appear"/> of a modal view model returns when the view closes.
        /// </summary>
        /// <returns><c>true</c> if a view was found and shown; <c>false</c> if the view model has no view.</returns>
        public bool Appear(INavigableViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));

            INavigableView view;
            lock (syncRoot)
            {
                if (!views.TryGetValue(viewModel, out view))
                {
                    Type viewType = FindViewType(viewModel.GetType());
                    view = viewType == null ? null : IoC.Instance.Resolve(viewType) as INavigableView;
                    if (view == null)
                        return false;

                    view.BindId = viewModel.BindId;
                    views[viewModel] = view;
                }
            }

            view.Appear(viewModel);
            return true;
        }

        /// <summary>
        /// Hides the view of <paramref name="viewModel"/> and forgets it.
        /// </summary>
        /// <returns><c>true</c> if the view model had a view shown.</returns>
        public bool Disappear(INavigableViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));

            INavigableView view;
            lock (syncRoot)
            {
                if (!views.TryGetValue(viewModel, out view))
                    return false;

                views.Remove(viewModel);
            }

            view.Disappear();
            return true;
        }

        private Type FindViewType(Type viewModelType)
        {
            if (viewTypes.TryGetValue(viewModelType, out Type found))
                return found;

            IReadOnlyList<Assembly> assemblies = IoC.Instance.CustomAssemblies;
            for (Type type = viewModelType; type != null && type != typeof(object); type = type.BaseType)
            {
                if (!type.Name.EndsWith(ViewModelSuffix, StringComparison.Ordinal))
                    continue;

                string viewName = type.Name.Substring(0, type.Name.Length - ViewModelSuffix.Length) + "View";
                found = assemblies
                    .SelectMany(GetLoadableTypes)
                    .FirstOrDefault(item => item.Name == viewName && !item.IsAbstract && typeof(INavigableView).IsAssignableFrom(item));
                if (found != null)
                {
                    viewTypes[viewModelType] = found;
                    return found;
                }
            }

            return null;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(item => item != null);
            }
        }
    }
}
