/*
 * Handles taps on mini-map room marks and on the shop button in the menu. Awake finds or creates
 * the BG, EF and LocalizedString manager objects that the handlers use. A tap reads the room
 * letter and floor from the tapped button's name, looks up that floor's saved room flags, and
 * opens either a portal pop-up for that room or a message pop-up. Each pop-up is built from a
 * Resources prefab, attached to the Canvas at the end of the frame, and given a fixed name so
 * other code can find it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class MiniMapScript : MonoBehaviour {

    private LocalizedString localString;
    private BG bgManager;
    private EF efManager;
    /// <summary>
    /// One string per floor, indexed by floor minus one, so floors 1 to 21 have an entry; the
    /// position of a room's letter in its floor's string is the index of that room's flag in the
    /// saved MiniMapRoomOpen string, so on floor 7 "ABCDEFG" puts room E at index 4.
    /// </summary>
    private string[] roomPrefixInEachFloor = { "A", "A", "AB", "AB", "ABC", "ABCDE", "ABCDEFG", "ABCDEFGHI", "ABCDEFGHIJ",
                                               "ABCDEFGHIJKL", "ABCDEFGHIJKLMNO", "ABCEFGHIJKLMNOPQ", "ABCDEFGHIJKLMNOPQRS", "ABCDEFGHIJKLMNOP",
                                               "ABCDEFGHIJKLMNOPQR", "ABCDEFGHIJKLMNO", "ABCDEFGHIJKLM", "ABCDEFGHIJKLMNOPQ",
                                               "ABCDEFGHIJKLMNO", "ABCDEFGH", "ABCDE" };

	// Use this for initialization
	void Awake () {
        // Each manager is looked up by its GameObject name and created only when missing, then
        // kept across scene loads; DontDestroyOnLoad acts on the component's whole GameObject, so
        // later scenes find the same object through GameObject.Find.
        if (GameObject.Find("BGManager") != null)
        {
            bgManager = GameObject.Find("BGManager").GetComponent<BG>();
            DontDestroyOnLoad(bgManager);
        }
        else
        {
            GameObject bgmanagerObj = new GameObject("BGManager");
            bgManager = bgmanagerObj.AddComponent<BG>();
            DontDestroyOnLoad(bgManager);
        }

        if (GameObject.Find("EFManager") != null)
        {
            efManager = GameObject.Find("EFManager").GetComponent<EF>();
            DontDestroyOnLoad(efManager);
        }
        else
        {
            GameObject efObj = new GameObject("EFManager");
            efManager = efObj.AddComponent<EF>();
            DontDestroyOnLoad(efManager);
        }

        if (GameObject.Find("LocalizedStringManager") != null)
        {
            localString = GameObject.Find("LocalizedStringManager").GetComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        }
        else
        {
            GameObject localStrObj = new GameObject("LocalizedStringManager");
            localString = localStrObj.AddComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
        }
    }

    /// <summary>
    /// Reads the pressed button from EventSystem.current, so it must be called from a map mark
    /// button's click event.
    /// </summary>
    public void OnMapMarkClicked()
    {
        efManager.PlayEffect(EF.Effect.Select);

        // Characters 5 to 7 of the button name must be a room letter and a two-digit floor; if
        // they are "B07", the room letter is B and the floor is 7.
        string clickedRoomName = EventSystem.current.currentSelectedGameObject.name.Substring(5, 3);
        int floor = int.Parse(clickedRoomName.Substring(1, 2));
        // Single-digit floors lose the leading zero, so "B07" becomes "B7" while "C12" stays as
        // is; this short form is what the portal pop-up receives.
        if (floor < 10)
        {
            clickedRoomName = clickedRoomName.Substring(0, 1) + floor.ToString();
        }

        // Room A on floor 1 never opens a portal and only shows a message.
        if (clickedRoomName.Equals("A1"))
        {
            StartCoroutine(CallRoomNotOpenedPopUp(localString.GetLocalizedStringInMenuPopUp("MENU_MAP_PORTAL_NOTNEEDED")));
            return;
        }

        // calculating which map to get from PlayerPrefs
        string playerPrefMapKeyName = floor.ToString();

        // Each floor stores its room flags under its own key, such as MiniMapRoomOpen7; an empty
        // or missing value means no room on that floor counts as visited.
        string miniMapRoomArrStr = SecuredPlayerPrefs.GetString("MiniMapRoomOpen" + playerPrefMapKeyName, string.Empty);

        if (miniMapRoomArrStr.Length > 0)
        {
            // The room letter's position in the floor's prefix string selects one flag character:
            // "1" opens the portal pop-up and any other character shows the not-visited message,
            // so the stored string must be at least that long.
            int substrIdx = roomPrefixInEachFloor[floor - 1].IndexOf(clickedRoomName.Substring(0, 1));
            if (miniMapRoomArrStr.Substring(substrIdx, 1).Equals("1"))
            {
                StartCoroutine(CallPortalPopUp(clickedRoomName));
            }
            else
            {
                StartCoroutine(CallRoomNotOpenedPopUp(localString.GetLocalizedStringInMenuPopUp("MENU_MAP_PORTAL_NOTVISITED")));
                return;
            }
        }
        else
        {
            StartCoroutine(CallRoomNotOpenedPopUp(localString.GetLocalizedStringInMenuPopUp("MENU_MAP_PORTAL_NOTVISITED")));
            return;
        }
    }

    /// <summary>
    /// Shows a one-button message pop-up, or does nothing if a CommonPopUpPanel is already in the
    /// scene, so repeated taps don't stack pop-ups.
    /// </summary>
    private IEnumerator CallRoomNotOpenedPopUp(string message)
    {
        if (GameObject.Find("CommonPopUpPanel") != null)
        {
            yield return null;
            yield break;
        }

        GameObject popupObject =
            Instantiate(Resources.Load<GameObject>("Prefabs/CommonPopUpPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity)
            as GameObject;

        // Parenting, renaming and setup wait until the end of the frame after instantiation.
        yield return new WaitForEndOfFrame();

        // Passing false keeps the prefab's local layout under the Canvas rather than its world
        // position; the fixed name replaces the "(Clone)" suffix Unity adds, and it is the name
        // the existence check above looks for.
        popupObject.transform.SetParent(GameObject.Find("Canvas").transform, false);
        popupObject.name = "CommonPopUpPanel";
        popupObject.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>()
            .SetCaller(CommonPopUpScript.POPUPCALLER.MiniMap_RoomNotOpened);
        popupObject.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>()
            .SetPopUpMessageText(message, TextAnchor.MiddleCenter);
        popupObject.transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>()
            .SetOKButtonText(localString.GetLocalizedStringInCommon("COMMON_OK"));
    }

    public void OnRoomNotOpenedClosed()
    {
        efManager.PlayEffect(EF.Effect.Close);
    }

    /// <summary>
    /// Opens the portal pop-up and passes it the short room name such as "B7"; unlike the message
    /// pop-up there is no check for an existing instance, and the name PortalPopUpPanel is what
    /// PortalPopUpScript finds when it closes.
    /// </summary>
    private IEnumerator CallPortalPopUp (string clickedRoomName)
    {
        GameObject popupObject =
            Instantiate(Resources.Load<GameObject>("Prefabs/PortalPopUpPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity)
            as GameObject;

        yield return new WaitForEndOfFrame();

        popupObject.transform.SetParent(GameObject.Find("Canvas").transform, false);
        popupObject.name = "PortalPopUpPanel";
        popupObject.transform.FindChild("PortalManager").GetComponent<PortalPopUpScript>()
            .SetMapMarkImageAndFloor(clickedRoomName);
    }

    public void OnCallShopButtonClicked()
    {
        efManager.PlayEffect(EF.Effect.Select);
        StartCoroutine(CallShopPopUp());
    }

    private IEnumerator CallShopPopUp()
    {
        GameObject popupObject =
            Instantiate(Resources.Load<GameObject>("Prefabs/ShopPopUpPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity)
            as GameObject;

        yield return new WaitForEndOfFrame();

        popupObject.transform.SetParent(GameObject.Find("Canvas").transform, false);
        popupObject.name = "ShopPopUpPanel";
        popupObject.transform.FindChild("ShopManager").GetComponent<ShopPopUpScript>()
            .DoShineAnimation(3); // portal
    }
}
