/*
 * Drives the emotion panel's Animation on the parent. The open types play and wait. chooseThis
 * sends emotionNr and then starts the close clip, while closeAgain plays the close clip and waits.
 * SetEmoticon must supply gameType, uid and the archive flag before chooseThis runs.
 */
using UnityEngine;
using System.Collections;

public class Interact_Emotion : InteractionScript {
	public EmotionType emotionType;
	public int emotionNr = 1;

	private string uid;
	private bool globalArchive;
	/// <summary>
	/// gameType defaults to 0, so any value but 1 routes to OnlineCoop.
	/// </summary>
	private int gameType; //if 1 -> OnlineData, if 2 -> OnlineCoop

	public enum EmotionType {
		openAll = 0,
		chooseThis = 1,
		openMore1 = 2,
		closeAgain = 10
		}

	public override void Do (InteractableElement i) {
		StartCoroutine(EnableObject());
	}
	
	public override IEnumerator RunYield (InteractableElement i) {
		yield return StartCoroutine(EnableObject());
	}

	private IEnumerator EnableObject () {
		yield return null;

		switch(emotionType) {
			case EmotionType.openAll:
				Animation animation = transform.parent.GetComponent<Animation>();
				animation.Play("SendEmotionIncomingOpen1");
				while(animation.isPlaying)
					yield return null;
				break;
			case EmotionType.openMore1:
				Animation openMoreAnimation = transform.parent.GetComponent<Animation>();
				openMoreAnimation.Play("SendEmotionIncomingOpen2");
				while(openMoreAnimation.isPlaying)
					yield return null;
				break;
			case EmotionType.chooseThis:
				// SendEmotion runs as its own coroutine and is not awaited.
				if(gameType == 1)
					StartCoroutine(GameObject.FindGameObjectWithTag("OnlineTag").GetComponent<OnlineData>().SendEmotion(emotionNr, uid, globalArchive, 0));
				else
					FindObjectOfType<OnlineCoop>().SetEmotionChoosed(emotionNr);

				// Not awaited, so ActionFinished fires as the close clip starts.
				transform.parent.GetComponent<Animation>().Play("SendEmotionOutgoingCloseAll");
				break;
			case EmotionType.closeAgain:
				Animation closeAnimation = transform.parent.GetComponent<Animation>();
				closeAnimation.Play("SendEmotionOutgoingCloseAll");
				while(closeAnimation.isPlaying)
					yield return null;
				break;
		}
		ActionFinished();
	}

	public void SetEmoticon (int _gameType, string _uid, bool _globalArchive = true) {	
		gameType = _gameType;
		uid = _uid;
		globalArchive = _globalArchive;
	}
}
