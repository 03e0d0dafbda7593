using CallAdmin.Core;
using CallAdmin.Core.Migration;
using CallAdmin.Core.Manager;
using CallAdmin.MVVM.Model.Manager;
using System.Windows;
using Microsoft.Toolkit.Uwp.Notifications;

namespace CallAdmin.MVVM.ViewModel.Manager
{
    /// <summary>
    /// Holds no state or behaviour; constructing it has no effect.
    /// </summary>
    class UCViewModel
    {
        public UCViewModel()
        {
        }
    }
}
