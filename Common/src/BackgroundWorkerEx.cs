using System;
using System.Windows;
using System.Windows.Threading;
using Common;
namespace Common
{
   /// <summary>
   /// derived from  <see cref="System.ComponentModel.BackgroundWorker"/>
   /// added exception handling - as per default BackgroundWorker class doesnt propagate exception
   /// added additional property "UserData" of type object that can hold an arbitrary object
   /// </summary>
    public class BackgroundWorkerEx : System.ComponentModel.BackgroundWorker
    {
       /// <summary>
       /// derived from  <see cref="System.ComponentModel.BackgroundWorker"/>  
       /// added exception handling - as per default BackgroundWorker class doesnt propagate exception
       /// added additional property "UserData" of type object that can hold an arbitrary object
       /// </summary>
       public BackgroundWorkerEx() : base()
        {

        }

        /// <summary>
        /// overriden base member rethrowing an error of the worker before raising the completed event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnRunWorkerCompleted(System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Throwing here stops RunWorkerCompleted from being raised for a failed run. The
            // original error becomes the InnerException, and the new exception is thrown on the
            // thread that raises completion, usually the UI thread.
            if (e != null && e.Error != null) { 
                throw new Exception("Exception in Backgroundworker", e.Error);
            }
            base.OnRunWorkerCompleted(e);
        }

        /// <summary>get/set an arbitrary object that belongs to this worker</summary>
        public object UserData { get; set; }
    }
}
