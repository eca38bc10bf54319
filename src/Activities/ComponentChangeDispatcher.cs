using System;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace Fensanix.Foundation.Wwf.Activities
{
    /// <summary>
    /// Brackets a property change for the designer. The constructor captures the old value and
    /// raises ComponentChanging; Dispose raises ComponentChanged with the old and new values. Use
    /// it in a using block around the change.
    /// </summary>
    internal class ComponentChangeDispatcher : IDisposable
    {
        private IServiceProvider m_serviceProvider;
        private object m_component;
        private PropertyDescriptor m_property;
        private object m_oldValue;
        private object m_newValue;

        public ComponentChangeDispatcher(IServiceProvider serviceProvider, object component, PropertyDescriptor propertyDescriptor)
        {
            this.m_serviceProvider = serviceProvider;
            this.m_component = component;
            this.m_property = propertyDescriptor;

            IComponentChangeService changeService = serviceProvider.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (changeService != null)
            {
                 try
                {
                    this.m_newValue = this.m_oldValue = propertyDescriptor.GetValue(component);
                    // Listens once for the descriptor's value-changed event; OnValueChanged
                    // records the new value and unsubscribes, else Dispose does. If no event is
                    // raised, the reported new value equals the old one.
                    propertyDescriptor.AddValueChanged(component, this.OnValueChanged);
                    changeService.OnComponentChanging(component, propertyDescriptor);
                }
                catch (CheckoutException cEx)
                {
                    // A cancelled checkout is swallowed so the caller's using block carries on.
                    // Any other checkout failure propagates.
                    if (cEx == CheckoutException.Canceled)
                        return;
                    throw;
                }
            }
        }
        public void Dispose()
        {
            // The value-changed handler is removed here too, for a change that raised no event or
            // a cancelled checkout; removing it twice does nothing.
            this.m_property.RemoveValueChanged(this.m_component, this.OnValueChanged);
            // The service is looked up again rather than kept. If it is gone by now, no
            // ComponentChanged is raised.
            IComponentChangeService changeService = this.m_serviceProvider.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (changeService != null)
                changeService.OnComponentChanged(this.m_component, this.m_property, this.m_oldValue, this.m_newValue);
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            this.m_newValue = this.m_property.GetValue(this.m_component);
            this.m_property.RemoveValueChanged(this.m_component, this.OnValueChanged);
        }

    }
}
