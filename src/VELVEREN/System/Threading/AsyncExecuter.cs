/*
 * Hands work either to the thread that constructed the object or to a background OperationQueue.
 * The construction thread's SynchronizationContext and thread id are captured once, so the object
 * must be created on the thread that should receive main-thread callbacks. Main-thread work is
 * posted without waiting. Background work runs on the queue's worker thread one item at a time, in
 * the order added, and its exceptions are logged.
 */
namespace VELVEREN.System.Threading {
	using global::System;
	using global::System.Threading;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using VELVEREN.System;
	using Debug=global::UnityEngine.Debug;

	/// <summary>
	/// 単純なスレッドのラッピングクラス、必要に応じて追加的処理付与やアクセスを許可する
	/// </summary>
	public class AsyncExecuter {
		private SynchronizationContext _mainContext;
		private int _mainThreadId;
		private OperationQueue _queue;
		
		public AsyncExecuter(ThreadPriority prio = ThreadPriority.Normal){
			// したがってゲームではAwakeでインスタンスを作成する必要がある
			_mainContext = SynchronizationContext.Current;
			
			// isOnMainThread compares the current thread against this id.
			_mainThreadId = Thread.CurrentThread.ManagedThreadId;
			
			// _queue の初期化
			_queue = new OperationQueue(prio);
		}
		
		/// <summary>
		/// メインスレッド上で走らせる処理を登録する
		/// </summary>
		public void AddExecutionOnMainThread(SendOrPostCallback cb, object param){
			if(cb == null){
				Debug.LogError("cbがnull");
				return;
			}
			lock (_mainContext) {
				// Send だと排他になってしまう、コールバックを非同期でメインスレッド呼出し
				_mainContext.Post(cb, param);
			}
		}
		
		/// <summary>
		/// メインスレッド上で走らせる処理を登録する
		/// </summary>
		/// <param name="action">Action.</param>
		public void AddExecutionOnMainThread(Action action){
			if(action == null){
				Debug.LogError("actionがnull");
				return;
			}
			lock (_mainContext) {
				// Send だと排他になってしまう
				_mainContext.Post(ExecuteAction, (object)action);
			}
		}
		
		/// <summary>
		/// 処理を登録する
		/// </summary>
		/// <param name="opr">Opr.</param>
		/// <param name="param">Parameter.</param>
		public void AddAsyncExecution(OperationQueue.Operation opr, object param){
			if(opr == null){
				Debug.LogError("oprがnull");
				return;
			}
			_queue.Add(opr, param);
		}
		
		/// <summary>
		/// 処理を登録する
		/// </summary>
		/// <param name="action">Action.</param>
		public void AddAsyncExecution(Action action){
			if(action == null){
				Debug.LogError("actionがnull");
				return;
			}
			// The Action overloads wrap the delegate with ExecuteAction, whose object parameter
			// fits both SendOrPostCallback and Operation.
			_queue.Add(new OperationQueue.Operation(ExecuteAction), (object)action);
		}
		
		public bool isOnMainThread {
			get {
				return Thread.CurrentThread.ManagedThreadId == _mainThreadId;
			}
		}
		
		private void ExecuteAction(object action){
			// Anything that is not an Action, including null, is ignored.
			Action actionHandle = action as Action;
			if(actionHandle != null){
				actionHandle();
			}
		}
	}

}
