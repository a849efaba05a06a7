using System;

namespace Veldevik.Common
{
    /// <summary>
    /// Receives the change notifications of a solution it is added to.
    /// </summary>
    public interface INotifier
    {
        void Notification(object sender, EventArgs e);
    }
}
