/*
 * A debug panel that opens a websocket for a typed point id through WebProtocol and shows the
 * socket's open, message, error and close events as text. It also lets the user send a vote or
 * close the socket. Socket events are queued as actions and run in Update, which toggles the
 * operation panel and the connect button on open and close.
 */
using UnityEngine;

using System;
using UnityEngine.UI;

public class WebSocketDebugArea : MonoBehaviour
{
	public WebProtocol webProtocolInstance;

	public GameObject operationPanel;

	public InputField pointIdInput;
	public InputField outputDataInput;

	public Text incomingServerDataText;

	public Button connectButton;

	// The socket raises its events on its own thread; their changes to the UI are run here, on the main thread.
	readonly System.Collections.Concurrent.ConcurrentQueue<Action> onMainThread = new System.Collections.Concurrent.ConcurrentQueue<Action>();

	void Start ()
	{
	
	}

	void Update ()
	{
		// Runs every queued UI change in order on the main thread, emptying the queue each frame.
		Action action;
		while (onMainThread.TryDequeue(out action)) action();
	}

	public void clearIncoming()
	{
		if (incomingServerDataText != null)
		{
			incomingServerDataText.text = string.Empty;
			incomingServerDataText.gameObject.SetActive(false);
			incomingServerDataText.gameObject.SetActive(true);
		}
	}

	public void clearOutput()
	{
		if (outputDataInput != null)
		{
			outputDataInput.text = string.Empty;
		}
	}
	
	public void connect()
	{
		if (webProtocolInstance != null)
		{
			// int.Parse throws on empty or non-numeric input, before any socket work starts.
			webProtocolInstance.setCurrentGeoPointId(int.Parse(pointIdInput.text.Trim()));

			// Applies the same rebuild test as connectWebSocket here, so the handlers below attach
			// to the socket that will connect.
			if (webProtocolInstance.ws == null || webProtocolInstance.getLastWebSocketGeoPointId() != webProtocolInstance.currentWebSocketGeoPointId)
			{
				webProtocolInstance.initSocket();
			}
			
			// Handlers are added to ws on each call. They only enqueue work, so the UI is touched
			// only in Update.
			webProtocolInstance.ws.OnOpen += (sender, e) => onMainThread.Enqueue(() =>
			{
				if (incomingServerDataText != null)
				{
					incomingServerDataText.text += (incomingServerDataText.text.Length > 0 ? "\n" : string.Empty) + 
						"--open connection-- " + WebProtocol.connectedUrl;
				}

				if (operationPanel != null)
				{
					operationPanel.SetActive(true);
				}
				if (connectButton != null)
				{
					connectButton.interactable = false;
				}
			});
			
			webProtocolInstance.ws.OnMessage += (sender, e) => onMainThread.Enqueue(() =>
			{
				if (e.IsText)
				{
					if (incomingServerDataText != null)
					{
						incomingServerDataText.text += (incomingServerDataText.text.Length > 0 ? "\n" : string.Empty) +
							"--message--TEXT[" + e.Data.Length + "]\n" + e.Data;
					}
				}
				
				if (e.IsBinary)
				{
					if (incomingServerDataText != null)
					{
						incomingServerDataText.text += (incomingServerDataText.text.Length > 0 ? "\n" : string.Empty) +
							"--message--BINARY[" + e.RawData.Length + "]";
					}
				}
			});
			
			webProtocolInstance.ws.OnError += (sender, e) => onMainThread.Enqueue(() =>
			{
				if (incomingServerDataText != null)
				{
					incomingServerDataText.text += (incomingServerDataText.text.Length > 0 ? "\n" : string.Empty) +
						"--error--\n" + e.Message;
				}
			});
			
			webProtocolInstance.ws.OnClose += (sender, e) => onMainThread.Enqueue(() =>
			{
				if (incomingServerDataText != null)
				{
					incomingServerDataText.text += (incomingServerDataText.text.Length > 0 ? "\n" : string.Empty) +
						"--close--";
				}

				if (operationPanel != null)
				{
					operationPanel.SetActive(false);
				}

				if (connectButton != null)
				{
					connectButton.interactable = true;
				}
			});

			// Spends a free vote instead of connecting while any remain.
			webProtocolInstance.connectWebSocket();
		}
	}
	
	public void send()
	{
		if (webProtocolInstance != null)
		{
			webProtocolInstance.sendVote();
		}
	}

	public void close()
	{
		if (webProtocolInstance != null)
		{
			webProtocolInstance.closeWebSocket();
		}
		if (connectButton != null)
		{
			// Re-enabled right away instead of waiting for the queued close event.
			connectButton.interactable = true;
		}
	}
}
