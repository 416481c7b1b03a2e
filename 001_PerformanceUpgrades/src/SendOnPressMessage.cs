/*
 * Every frame, sends Message with the latest press state to ControllerTarget; a receiver is not
 * required.
 */
using UnityEngine;

public class SendOnPressMessage : MonoBehaviour {
	public GameObject ControllerTarget;
	public string Message;
	
	bool _pressed;
	
	void OnPress(bool pressed) {
		_pressed = pressed;
	}
	
	void Update() {
		if (ControllerTarget != null) {
			ControllerTarget.SendMessage(Message, _pressed, SendMessageOptions.DontRequireReceiver);
		}
	}
}
