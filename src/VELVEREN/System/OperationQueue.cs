namespace VELVEREN.System {
	using global::System;
	using global::System.Collections;
	using global::System.Threading;
	using global::System.Collections.Generic;

	/// <summary>
	/// シーケンシャルな操作を別スレッドで実行するためのキューイング管理
	/// </summary>
	public class OperationQueue {
		
		public delegate void Operation(object param);
		
		/// <summary>
		/// 操作の中身
		/// </summary>
		private struct OperationItem {
			public Operation operation;
			public object param;
			
			public OperationItem(Operation operation, object param){
				this.operation = operation;
				this.param = param;
			}
		}
		
		private Queue<OperationItem> _queue;
		private Thread _thread;
		private ThreadPriority _prio;
		
		/// <param name="prio">スレッドの優先度.</param>
		public OperationQueue (ThreadPriority prio){
			// 追加された処理を順次積んでおくキュー
			// 先頭にある処理を順番に実行していく仕組み
			_queue = new Queue<OperationItem>();
			
			// 直近で処理を開始したスレッド
			// スレッドが動いている時は _thread には値が入っている
			// キューを処理し尽くしたら _thread は null に
			_thread = null;
			
			// 作成されるスレッドのプライオリティ
			this._prio = prio;
		}

		public OperationQueue() : this(ThreadPriority.Normal){
		}
		
		~OperationQueue(){
			_queue = null;
		}
		
		/// <summary>
		/// 処理を追加する
		/// </summary>
		/// <param name="operation">オペレーションデリゲート.</param>
		public void Add(Operation operation, object param){
			if(operation == null){
				return;
			}
            // The same lock covers enqueue and the _thread check, so Run cannot exit between them
            // and strand an item.
            lock (_queue) {
                
                // 処理をキューの最後に積む
                _queue.Enqueue(new OperationItem(operation, param));
                
                // ほかのスレッドで Run 動作中でなければ、新しいスレッドで Run を動かす
                // これで、Run が動作中に引き続き Add を行った場合でも
                // Run は一つのスレッドのみで動くことになる
                if(_thread == null){
                    _thread = new Thread(new ThreadStart(this.Run));
                    _thread.Priority = _prio;
                    _thread.Start();
                }
            }
		}

		/// <summary>
		/// Run は常にシーケンシャルに動くことで排他が簡潔になっている
		/// </summary>
		private void Run(){
			// Run clears _thread under the lock only once the queue is empty, so at most one
			// worker is ever alive.
			while(true){
				// 排他させる
				OperationItem item;
                lock (_queue) {
                    if(_queue.Count == 0){
                        _thread = null;
                        break;
                    }
                    // 現スレッドにて処理するリクエストを取得
                    item = _queue.Dequeue();
                }

				// 処理を実行する
				try {
					item.operation(item.param);
				} catch (Exception e) {
					// The worker goes on with the queue; the failure is only logged.
					global::UnityEngine.Debug.LogException(e);
				}
			}
		}
	}
}
