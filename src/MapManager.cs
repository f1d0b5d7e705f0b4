using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the chosen map and hole range; hole picker images load one per coroutine step.
/// </summary>
public class MapManager : MonoBehaviour
{
	public static MapManager singleton;

	public LobbyPanelManager panelManager;

	public Image[] mapButtonImg;
	public Transform[] holePickersParent;
	public Image[] holePickersBtn;
	public Image lobbyImg;
	
	public GameObject mapPanel;
	public Transform mapParent;
	
	public int startHole;
	public int pocetJamiek;
	public int currentlySelectedMap;
	
	private void Awake () {
		if (singleton != null) {
			Debug.LogWarning (GetType () + " | Awake() instancia singletonu uz existuje -> destroy novy singleton - " + gameObject.name);
			Destroy (gameObject);
			return;
		}

		singleton = this;
		
		// load default map -> Ice
		currentlySelectedMap = 0;
		startHole = 1;
		pocetJamiek = 18;
	
	}

	private void Start () {
		// Child 0 of the map panel holds one map image for each map index.
		lobbyImg.sprite = mapPanel.transform.GetChild (0).GetChild (currentlySelectedMap).GetComponent <Image>().sprite;
	}
	
	
	public void OnMapClickIndex (int index)
	{
		if (currentlySelectedMap != index)
		{
			currentlySelectedMap = index;
		
			LoadHolePickerImages ();
		}
	}

	
	public void OnMapClickSprite (Image image)
	{
		// vymenit nahlad na vsetky 4 mapy
		ChangeImgOnAllButtons(image.sprite);
		
		// vymenit img v lobby buttone
		lobbyImg.sprite = image.sprite;

		ShowMapPanel (false);
	}
	
	public void ShowMapPanel (bool show)
	{
		if (show)
		{
			panelManager.ShowWindow(mapPanel.transform.GetChild(0).GetComponent<RectTransform>());
		}
		else
		{
			panelManager.HideWindow(mapPanel.transform.GetChild(0).GetComponent<RectTransform>());
		}
	}

	
	private void ChangeImgOnAllButtons(Sprite sprite)
	{
		for (int i = 0; i < mapButtonImg.Length; i++)
		{
			mapButtonImg[i].sprite = sprite;
		}
	}
	
	
	/// <summary>
	/// Stops a running chain and restarts it from hole 1; holes 1 to 18 load one by one, and step 19 loads the
	/// all-holes image.
	/// </summary>
	private void LoadHolePickerImages ()
	{
		StopCoroutine("LoadResource"); // the chain of the map chosen before
		hole = 1;
		LoadHoleButtonImg ();
		LoadClipAsync ();
	}

	private int hole;

	
	
 	private void LoadHoleButtonImg ()
	 {
		 Sprite clippedSprite;

		 // Start hole 1 with 18 holes means the full course, shown by the levelAll image.
		 if (startHole == 1 && pocetJamiek == 18)
		 {
			 clippedSprite = Resources.Load<Sprite>("Icons/holes/level" + currentlySelectedMap + "/levelAll");
		 }
		 else
		 {
			 clippedSprite = Resources.Load<Sprite>("Icons/holes/level" + currentlySelectedMap + "/level" + startHole);
		 }
		 


		 for (int i = 0; i < holePickersBtn.Length; i++)
		 {
			 holePickersBtn[i].GetComponent<Image>().sprite = clippedSprite;
		 }
	}
	
	private void LoadClipAsync ()
	{
		if (hole <= 19)
		{
			// Uses the string overload so the coroutine matches the string form of StopCoroutine.
			StartCoroutine("LoadResource"); // start asynchronous loading for each level | must use a string version or you throw exception
		}
	}
	
	IEnumerator LoadResource ()
	{
		ResourceRequest request;
		if (hole != 19)
		{ 
			request = Resources.LoadAsync<Sprite>("Icons/holes/level" + currentlySelectedMap + "/level" + hole);
		}
		else
		{
			request = Resources.LoadAsync<Sprite>("Icons/holes/level" + currentlySelectedMap + "/levelAll");
		}

		yield return request;
		

		// naloaduje to postupne pre kazde z prveho view

		for (int i = 0; i < holePickersParent.Length; i++)
		{
			// For step 19 this reads child 18, so each picker needs at least 19 children.
			Transform levelTransform = holePickersParent[i].GetChild(hole-1);
			
			// load img
			levelTransform.GetComponent<Image>().sprite = request.asset as Sprite;


			// load star data | 18 18
			Transform starsParent = levelTransform.Find("Stars");
			if (starsParent != null)
			{
				starsParent.GetComponent<HoleElementInit>().CheckActualMapElement();
			}
		}
		
		// Moving on to the next hole only after this one loads keeps the loads in order.
		hole++;
		LoadClipAsync ();
	}



	public void SetPocetJamiek (int pocet)
	{
		pocetJamiek = pocet;
	}

	public void SetStartHole (int hole)
	{
		startHole = hole;
	}

}
