using System;
using System.Linq.Expressions;
using System.Reflection;
using ObvaVex.Components.Entities;

namespace ObvaVex.Components.ViewModels
{
    /// <summary>
    /// Base class of the view models: it notifies its property changes as <see cref="NotificableEntity"/> does,
    /// also by naming the property with a lambda (<c>() => Name</c>), and can refresh every public property at once.
    /// </summary>
    /// <seealso cref="ObvaVex.Components.Entities.NotificableEntity" />
    public class BaseViewModel : NotificableEntity
    {
        /// <summary>
        /// Sets the property that <paramref name="property"/> names; see <see cref="NotificableEntity.SetProperty{T}(ref T, T, string)"/>.
        /// </summary>
        /// <returns><c>true</c> if the property has changed; otherwise, <c>false</c></returns>
        protected bool SetProperty<T>(ref T oldValue, T newValue, Expression<Func<T>> property)
        {
            return SetProperty(ref oldValue, newValue, GetPropertyName(property));
        }

        /// <summary>
        /// Raises <see cref="NotificableEntity.PropertyChanged"/> for the property that <paramref name="property"/> names.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(GetPropertyName(property));
        }

        /// <summary>
        /// Raises <see cref="NotificableEntity.PropertyChanged"/> for every public instance property, so that bindings read them all again.
        /// </summary>
        public virtual void RefreshAllPublicProperties()
        {
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0)
                    OnPropertyChanged(property.Name);
            }
        }

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;

            if (body is MemberExpression member)
                return member.Member.Name;

            throw new ArgumentException("The expression must name a property, as in () => Name.", nameof(property));
        }
    }
}
