using System;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   //this is an abstract class for comms tasks that need to support some significant state management around the executetask function
   //using the executetask function of this base class will throw an exception if executetask has ever been called in the past.
   //The substance of the executetask function is left to the child class
   internal abstract class SingleAllowableCallCommsTask : ICommsTask
   {
      /// <summary>
      /// Set on the first call to ExecuteTask; a second call throws until ResetCalledState clears
      /// it.
      /// </summary>
      private bool alreadyCalled;

      
      internal SingleAllowableCallCommsTask()
      {
         alreadyCalled = false;
      }

      public abstract int TimeOut { get; set; }

      
      /// <summary>
      /// Derived tasks must call this first so the single-call check runs before any comms work
      /// starts.
      /// </summary>
      public virtual void ExecuteTask( CommsObjectState commsObject, Action<CommsTaskResult, ICommsTaskResultPayload> handler,
         CommsTaskQueueCancellationToken cancelToken )
      {
         if ( alreadyCalled )
         {
            throw new InvalidOperationException( "Can not call this task multiple times" );
         }

         alreadyCalled = true;
      }

      
      /// <summary>
      /// Lets the same task instance be executed again, for example when it is retried.
      /// </summary>
      internal void ResetCalledState()
      {
         alreadyCalled = false;
      }
   }
}
