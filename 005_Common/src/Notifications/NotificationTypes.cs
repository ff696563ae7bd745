/*
 * Declares a disposable notification source for subscription and purchase operations, and fifteen
 * numbered codes from 2000 through 2014. Its typed property accessors come in read/write pairs for
 * string, int and bool, each keyed by a Common.ErrorKind value.
 */
namespace Notifications
{
    using System;
    using Microsoft.WindowsCE.Forms;

    internal interface INotificationSource : IDisposable
    {
        event EventHandler OperationCompleted;

        void Initialize();

        /// <summary>
        /// These subscription operations return void; the interface's only success query is
        /// LastOperationSucceeded, and its only event is OperationCompleted.
        /// </summary>
        void ChangeSubscriptionNumber(string number);

        void StartPurchase(string product, Common.UpdatePhase phase, DateTime time);

        void CancelSubscription(string number);

        bool LastOperationSucceeded();

        string ReadSubscriptionNumber();

        void BringToFront();

        /// <summary>
        /// Takes the window message by ref, so an implementation can change it in place before the
        /// bool result is returned.
        /// </summary>
        bool FilterWindowMessage(ref Message message);

        bool CheckImsiInRange(string imsi);

        string ReadStringProperty(Common.ErrorKind property);

        void WriteStringProperty(Common.ErrorKind property, string value);

        int ReadIntegerProperty(Common.ErrorKind property);

        void WriteIntegerProperty(Common.ErrorKind property, int value);

        bool ReadBooleanProperty(Common.ErrorKind property);

        void WriteBooleanProperty(Common.ErrorKind property, bool value);
    }

    internal enum NotificationCode
    {
        Code2000 = 2000,
        Code2001 = 2001,
        Code2002 = 2002,
        Code2003 = 2003,
        Code2004 = 2004,
        Code2005 = 2005,
        Code2006 = 2006,
        Code2007 = 2007,
        Code2008 = 2008,
        Code2009 = 2009,
        Code2010 = 2010,
        Code2011 = 2011,
        Code2012 = 2012,
        Code2013 = 2013,
        Code2014 = 2014,
    }
}
