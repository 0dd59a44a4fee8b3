/*
 * Queues modal messages and shows them one at a time through ModalPanel. Each constructed instance
 * enqueues itself. ConsumeQueue only raises a flag, and the next custom update tick starts the
 * chain. After that, each modal close shows the next entry. When the queue empties, the splash
 * money display fades out and consuming ends.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class QueueModalPanel {
	public static Queue<QueueModalPanel> QueueModal = new Queue<QueueModalPanel> ();
	private static bool _canConsume = false;
	private static bool _initialized = false;
	private static bool _isConsuming = false;
	public System.Action OnClickOk;
	public System.Action OnClickCancel;
	public string Text {get; set;}
	public bool WithCancel {get; set;}
	public bool ShowMoney {get; set;}
	public QueueModalPanel(string t, System.Action okClick, System.Action cancelClick = null, bool cancel = false, bool showMoney = false) {
		Text = t;
		WithCancel = cancel;
		OnClickOk = okClick;
		OnClickCancel = cancelClick;
		ShowMoney = showMoney;
		QueueModal.Enqueue(this);
	}

	public static void Initialize() {
		if (!_initialized) {
			// Removing first keeps _OnUpdate from being attached twice.
			EventDispatcherStatic.OnCustomUpdate -= _OnUpdate;
			EventDispatcherStatic.OnCustomUpdate += _OnUpdate;
			_initialized = true;
		}
	}

	public static void ConsumeNext() {
		if (QueueModal.Count > 0) {
			QueueModalPanel instance = QueueModal.Dequeue();
			if(SceneSingleton<TransitionMenu>.IsInstanced() && instance.ShowMoney){
				SceneSingleton<TransitionMenu>.Instance.splashUserMoney.SetActive(true);
			}
			// Chains the queue: closing this modal shows the next entry, or runs the empty-queue
			// branch.
			ModalPanel.Instance.onCloseModal += () => {
				QueueModalPanel.ConsumeNext();
			};
			// Previous OK handlers are cleared so only this entry's callback runs; cancel handlers
			// are cleared only for entries that have a cancel button.
			ModalPanel.Instance.ClearClickOk ();
			ModalPanel.Instance.onClickOk += () => {
				if(instance.OnClickOk != null) {
					instance.OnClickOk();
				}
			};
			if(instance.WithCancel) {
				ModalPanel.Instance.ClearClickCancel ();
				ModalPanel.Instance.onClickCancel += () => {
					if(instance.OnClickCancel != null) {
						instance.OnClickCancel();
					}
				};
				ModalPanel.Instance.ShowModalCancel(instance.Text, "?");
			} else {
				ModalPanel.Instance.ShowModal(instance.Text, "!");
			}
		} else {
			if(SceneSingleton<TransitionMenu>.IsInstanced() && SceneSingleton<TransitionMenu>.Instance.splashUserMoney.activeSelf){
				TweenAlpha.Begin(SceneSingleton<TransitionMenu>.Instance.splashUserMoney, 1.0f, 0.0f);
				// Deactivates just after the 1 s fade ends, with a 0.01 s margin.
				Utils.CallDelayCoroutine(()=>{
					SceneSingleton<TransitionMenu>.Instance.splashUserMoney.SetActive(false);
				},1.01f);
			}
			_isConsuming = false;
		}
	}

	public static void ConsumeQueue() {
		// Ignored while a chain is running, because each close already pulls the next entry.
		if (!_isConsuming) {
			_canConsume = true;
		}
	}

	private static void _OnUpdate() {
		if (_canConsume && QueueModal.Count > 0) {
			_isConsuming = true;
			_canConsume = false;
			ConsumeNext();
		} else {
			// A request made while the queue is empty is dropped rather than kept for later
			// entries.
			_canConsume = false;
		}
	}
}
