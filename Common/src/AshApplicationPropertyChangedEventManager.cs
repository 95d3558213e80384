using System;
using System.Linq;
using System.Windows;

namespace Common
{
   /// <summary>
   /// implementation of weak event pattern for type <see cref="AshApplication.PropertyChanged"/>
   /// </summary>
    public class AshApplicationPropertyChangedEventManager : WeakEventManager
    {
        /// <summary>
        /// Return the current instance: create one if needed!
        /// </summary>
        public static AshApplicationPropertyChangedEventManager CurrentManager
        {
            get
            {
                System.Type managerType = typeof(AshApplicationPropertyChangedEventManager);
                // One manager per type is kept by WeakEventManager; it is created lazily on first
                // use.
                AshApplicationPropertyChangedEventManager manager = (AshApplicationPropertyChangedEventManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new AshApplicationPropertyChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }

        /// <summary>
        /// private constructor - singleton implementation needed for WeakEventListeners...
        /// </summary>
        private AshApplicationPropertyChangedEventManager()
        {
        }

        #region public methods
        /// <summary>
        /// public method - add listener for this event manager...
        /// </summary>
        /// <param name="source"> source object of the event </param>
        /// <param name="listener"> listener for the event, this listener must be of type IWeakEventListener and the handler must have the same signature </param>
        public static void AddListener(object source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        /// <summary>
        /// public method - remove listener from this event manager...
        /// </summary>
        /// <param name="source"> source object of the event </param>
        /// <param name="listener"> listener for the event that is to be removed </param>
        public static void RemoveListener(object source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        #endregion public methods

        #region Base class overrides
        /// <summary>
        /// Called when the first lister is added
        /// </summary>
        /// <param name="source"></param>
        protected override void StartListening(object source)
        {
            // The source argument is ignored; the manager always listens to Application.Current,
            // which must be an AshApplication or this cast throws InvalidCastException.
            AshApplication sourceElement = (AshApplication)Application.Current;
            if (sourceElement != null)
            {
                sourceElement.PropertyChanged += new System.EventHandler(DeliverEvent);
            }
        }
        /// <summary>
        /// Called when the last listener has been removed
        /// </summary>
        /// <param name="source"></param>
        protected override void StopListening(object source)
        {
            AshApplication sourceElement = (AshApplication)Application.Current;
            if (sourceElement != null)
            {
                // Removing a new delegate works because delegates compare equal when they have the
                // same target and method.
                sourceElement.PropertyChanged -= new System.EventHandler(DeliverEvent);
            }
        }
        #endregion Base class overrides
    }
}
