/*
 * Switches a banner between Chinese and English, and between two fruit rewards, then rewrites
 * every label from that state. A click on this object flips isen, the idinput field's end-of-edit
 * event triggers a redraw, and the public changeno can also be called directly. changeno first
 * picks the fruit name f from no and isen. varchange then sets the element label ele and the
 * colours from the load component's ele, and the creature label t from the type Text. Last,
 * textchange builds every tk2d mesh, position and UI Text from ele, t and f, so it must run after
 * the other two steps.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// OnMouseDown is only raised for objects with a collider, so the required BoxCollider is what
/// makes this object clickable.
/// </summary>
[RequireComponent (typeof(BoxCollider))]

public class mouseclick2banner : MonoBehaviour {

    public GameObject e;
    public TextMesh self;
    public GameObject toplabel;
    public GameObject bottomlabel;
    public GameObject toptabel;
    public GameObject bottomtabel;
    /// <summary>
    /// Each changeno call flips this flag. After a call it is true exactly when the star fruit name
    /// was chosen. The callers that pre-flip it cancel out that flip.
    /// </summary>
    public bool no = true;
    /// <summary>
    /// Chooses the English or Chinese wording in all three helpers. Only OnMouseDown changes it.
    /// </summary>
    public bool isen = false;
    /// <summary>
    /// ot1 and ot2 receive the first-purchase headings; oc1 and oc2 receive the reward lists built
    /// from ele and f.
    /// </summary>
    public tk2dTextMesh ot1;
    public tk2dTextMesh ot2;
    public tk2dTextMesh oc1;
    public tk2dTextMesh oc2;

    /// <summary>
    /// ut1–ut6 receive the headings for the six purchase tiers written in their strings (3, 6, 60,
    /// 90, 120 and 180). uc1–uc6 receive each tier's reward list.
    /// </summary>
    public tk2dTextMesh ut1;
    public tk2dTextMesh ut2;
    public tk2dTextMesh ut3;
    public tk2dTextMesh ut4;
    public tk2dTextMesh ut5;
    public tk2dTextMesh ut6;
    public tk2dTextMesh uc1;
    public tk2dTextMesh uc2;
    public tk2dTextMesh uc3;
    public tk2dTextMesh uc4;
    public tk2dTextMesh uc5;
    public tk2dTextMesh uc6;

    /// <summary>
    /// t1 and o1, and likewise t2 and o2, always get the same text and scale; only t1 and t2 are
    /// recoloured by element.
    /// </summary>
    public tk2dTextMesh t1;
    public tk2dTextMesh t2;

    public tk2dTextMesh o1;
    public tk2dTextMesh o2;

    /// <summary>
    /// Set in Start; varchange reads its ele field, so changeno throws if it runs before Start.
    /// </summary>
    private load l;

    /// <summary>
    /// The y position of these objects is moved to a different fixed value for each language.
    /// </summary>
    public GameObject oto1;
    public GameObject oto2;

    public GameObject uto1;
    public GameObject uto2;

    public Text date;
    public Text date2;
    public Text date3;
    public Text type;
    public Outline out1;
    public Outline out2;
    public Outline out3;

    /// <summary>
    /// Initial values only; changeno and varchange overwrite all three before textchange reads
    /// them.
    /// </summary>
    private string ele = "光";
    private string t = "幻獸";
    private string f = "回復果實";

    private InputField fe;
    // Use this for initialization
    void Start () {
        // e must carry a load component, and the scene must contain an object named idinput with
        // an InputField. Otherwise GetComponent or the Find result is null and later calls throw.
        l = e.GetComponent<load> ();
        fe = GameObject.Find ("idinput").GetComponent<InputField> ();
        // Pre-flipping no cancels the flip inside changeno, so finishing an edit redraws
        // everything with the same fruit and language. Example: with no true, the pre-flip makes
        // it false, changeno takes its else branch, keeps the star fruit and sets no back to true.
        fe.onEndEdit.AddListener (delegate {
            no = !no;
            changeno ();
        });
    }

    /// <summary>
    /// Both branches flip isen and pre-flip no, so a click changes only the language. Example: isen
    /// false and no true becomes isen true; changeno sees no false, picks "Starfruit" and restores
    /// no to true.
    /// </summary>
    void OnMouseDown () {
        if (isen == true) {
            isen = false;
            no = !no;
            changeno ();
        } else {
            isen = true;
            no = !no;
            changeno ();
        }
    }

    /// <summary>
    /// Chooses the branch from the value of no it receives and stores the opposite. A direct call
    /// with no true therefore selects the stamina fruit name and leaves no false; the next direct
    /// call selects the star fruit again.
    /// </summary>
    public void changeno () {
        if (no == true) {
            no = false;            
            if (isen == true) {
                f = "Stamina Fruit";
            } else {
                f = "回復果實";
            }
        } else {
            no = true;
            if (isen == true) {
                f = "Starfruit";
            } else {
                f = "流星果實";
            }
        }
        // varchange must come before textchange, because textchange only concatenates the ele and
        // t strings that varchange leaves in the fields.
        varchange ();
        textchange ();
    }

    /// <summary>
    /// Maps the two source keys to the language chosen by isen and sets the element colour scheme.
    /// </summary>
    void varchange () {
        // Each of the five element keys sets a two-colour gradient on t1 and t2 and one outline
        // colour on out1–out3. It also sets ele to the key itself or, in English, to its English
        // name.
        switch (l.ele) {
            case "火":
            {

                // color and color2 are the tk2dTextMesh's two gradient colours; each case writes
                // the same pair to t1 and t2.
                t1.color = new Color32((byte)255,(byte)0,(byte)0,(byte)255);
                t1.color2 = new Color32((byte)255,(byte)148,(byte)34,(byte)255);

                t2.color = new Color32((byte)255,(byte)0,(byte)0,(byte)255);
                t2.color2 = new Color32((byte)255,(byte)148,(byte)34,(byte)255);
                // An alpha of 149 out of 255 keeps every outline partly transparent.
                out1.effectColor = new Color32((byte)255,(byte)0,(byte)0,(byte)149);
                out2.effectColor = new Color32((byte)255,(byte)0,(byte)0,(byte)149);
                out3.effectColor = new Color32((byte)255,(byte)0,(byte)0,(byte)149);
    
                if(isen == true)
                {
                    ele = "Fire";
                }
                else
                    ele = "火";

                break;
            }
            case "水":
            {
                t1.color = new Color32((byte)0,(byte)86,(byte)255,(byte)255);
                t1.color2 = new Color32((byte)34,(byte)246,(byte)255,(byte)255);

                t2.color = new Color32((byte)0,(byte)86,(byte)255,(byte)255);
                t2.color2 = new Color32((byte)34,(byte)246,(byte)255,(byte)255);
                out1.effectColor = new Color32((byte)19,(byte)177,(byte)255,(byte)149);
                out2.effectColor = new Color32((byte)19,(byte)177,(byte)255,(byte)149);
                out3.effectColor = new Color32((byte)19,(byte)177,(byte)255,(byte)149);

                if(isen == true)
                {
                    ele = "Water";
                }
                else
                    ele = "水";

                break;
            }
            case "木":
            {

                t1.color = new Color32((byte)20,(byte)167,(byte)0,(byte)255);
                t1.color2 = new Color32((byte)190,(byte)255,(byte)103,(byte)255);

                t2.color = new Color32((byte)20,(byte)167,(byte)0,(byte)255);
                t2.color2 = new Color32((byte)190,(byte)255,(byte)103,(byte)255);
                out1.effectColor = new Color32((byte)19,(byte)255,(byte)52,(byte)149);
                out2.effectColor = new Color32((byte)19,(byte)255,(byte)52,(byte)149);
                out3.effectColor = new Color32((byte)19,(byte)255,(byte)52,(byte)149);

                if(isen == true)
                {
                    ele = "Wood";
                }
                else
                    ele = "木";

                break;
            }
            case "光":
            {

                t1.color = new Color32((byte)255,(byte)126,(byte)126,(byte)255);
                t1.color2 = new Color32((byte)251,(byte)255,(byte)0,(byte)255);

                t2.color = new Color32((byte)255,(byte)126,(byte)126,(byte)255);
                t2.color2 = new Color32((byte)251,(byte)255,(byte)0,(byte)255);
                out1.effectColor = new Color32((byte)255,(byte)122,(byte)19,(byte)149);
                out2.effectColor = new Color32((byte)255,(byte)122,(byte)19,(byte)149);
                out3.effectColor = new Color32((byte)255,(byte)122,(byte)19,(byte)149);

                if(isen == true)
                {
                    ele = "Light";
                }
                else
                    ele = "光";

                break;
            }
            case "暗":
            {

                t1.color = new Color32((byte)255,(byte)43,(byte)240,(byte)255);
                t1.color2 = new Color32((byte)255,(byte)252,(byte)146,(byte)255);

                t2.color = new Color32((byte)255,(byte)43,(byte)240,(byte)255);
                t2.color2 = new Color32((byte)255,(byte)252,(byte)146,(byte)255);
                out1.effectColor = new Color32((byte)213,(byte)19,(byte)255,(byte)149);
                out2.effectColor = new Color32((byte)213,(byte)19,(byte)255,(byte)149);
                out3.effectColor = new Color32((byte)213,(byte)19,(byte)255,(byte)149);

                if(isen == true)
                {
                    ele = "Dark";
                }
                else
                    ele = "暗";

                break;
            }
            // An unknown or empty element key falls back to the Light label and the Light text
            // gradient.
            default:
            {
                t1.color = new Color32((byte)255,(byte)126,(byte)126,(byte)255);
                t1.color2 = new Color32((byte)251,(byte)255,(byte)0,(byte)255);

                t2.color = new Color32((byte)255,(byte)126,(byte)126,(byte)255);
                t2.color2 = new Color32((byte)251,(byte)255,(byte)0,(byte)255);
                out1.effectColor = new Color32((byte)255,(byte)0,(byte)0,(byte)149);
                out1.effectColor = new Color32((byte)255,(byte)0,(byte)0,(byte)149);
                out2.effectColor = new Color32((byte)255,(byte)0,(byte)0,(byte)149);
                out3.effectColor = new Color32((byte)255,(byte)0,(byte)0,(byte)149);
    
                if(isen == true)
                {
                    ele = "Light";
                }
                else
                    ele = "光";

                break;
            }
               

        }

        // Reads the creature type from the UI Text's current contents. Any unlisted value,
        // including an empty string, is treated like the last listed key and gives the Unicorn
        // label in English.
        switch (type.text) {
            case "獅子":
                {
                    if (isen == true) {
                        t = "Lion";
                    } else
                        t = "獅子";
                    break;
                }
            case "狂狼":
                {
                    if (isen == true) {
                        t = "Wolf";
                    } else
                        t = "狂狼";
                    break;
                }
            case "戰牛":
                {
                    if (isen == true) {
                        t = "Bull";
                    } else
                        t = "戰牛";
                    break;
                }
            case "獵鷹":
                {
                    if (isen == true) {
                        t = "Eagle";
                    } else
                        t = "獵鷹";
                    break;
                }
            case "魔蛇":
                {
                    if (isen == true) {
                        t = "Snake";
                    } else
                        t = "魔蛇";
                    break;
                }
            case "幻獸":
                {
                    if (isen == true) {
                        t = "Unicorn";
                    } else
                        t = "幻獸";
                    break;
                }
            default:
                {
                    if (isen == true) {
                        t = "Unicorn";
                    } else
                        t = "幻獸";
                    break;
                }
        }

        

    }
    /// <summary>
    /// Writes the final wording of every label from isen, ele, t and f. Each branch sets the same
    /// set of meshes, so switching languages fully overwrites the previous text.
    /// </summary>
    void textchange () {
        if (isen == false) {
            // SendMessage runs a method named ch on each label object. With the default options,
            // Unity logs an error if no component there has that method.
            toplabel.SendMessage ("ch");
            bottomlabel.SendMessage ("ch");
            toptabel.SendMessage ("ch");
            bottomtabel.SendMessage ("ch");

            self.text = "英";

            // The ^C sequences followed by eight hex digits switch the tk2d text colour mid-string
            // as RGBA.
            ot1.text = "^CFF3A00FF活動期間首次^CFF9815FF購買120方塊^Cffe0b8ff即^CF9895AFF加送";
            ot1.Spacing = 1;
            ot1.scale = new Vector3 (0.75f, 0.75f, 0.7f);
            // ele and f are spliced in here; they come from varchange and changeno.
            oc1.text = "小妖大帝(" + ele + ")x10, " + f + "x5, 真．全能之魂x5, 狸貓星人x1, 超界石x1";
            // Only y is replaced; x and z keep their current values. English uses slightly
            // different y values (311, 252, 80, 10 instead of 307, 256, 90, 15).
            oto1.transform.position = new Vector3 (oto1.transform.position.x, 307f, oto1.transform.position.z);
            ot2.text = "^CFF3A00FF活動期間首次^CFF9815FF購買180方塊^Cffe0b8ff即^CF9895AFF加送";
            ot2.Spacing = 1;
            ot2.scale = new Vector3 (0.75f, 0.75f, 0.7f);
            oto2.transform.position = new Vector3 (oto2.transform.position.x, 256f, oto2.transform.position.z);
            oc2.text = "小妖大帝(" + ele + ")x20, " + f + "x8, 真．全能之魂x8, 狸貓星帝x1, 超界石x1";

            ut1.text = "^CFF9815FF購買3方塊^Cffe0b8ff即可得到";
            ut1.Spacing = 1;
            ut1.scale = new Vector3 (0.7f, 0.7f, 0.7f);
            uto1.transform.position = new Vector3 (uto1.transform.position.x, 90f, uto1.transform.position.z);
            ut2.text = "^CFF9815FF購買6方塊^Cffe0b8ff即可得到";
            ut2.Spacing = 1;
            ut2.scale = new Vector3 (0.7f, 0.7f, 0.7f);
            uto2.transform.position = new Vector3 (uto2.transform.position.x, 15f, uto2.transform.position.z);
            ut3.text = "^CFF9815FF購買60方塊^Cffe0b8ff即可得到";
            ut3.Spacing = 1;
            ut3.scale = new Vector3 (0.7f, 0.7f, 0.7f);
            ut4.text = "^CFF9815FF購買90方塊^Cffe0b8ff即可得到";
            ut4.Spacing = 1;
            ut4.scale = new Vector3 (0.7f, 0.7f, 0.7f);
            ut5.text = "^CFF9815FF購買120方塊^Cffe0b8ff即可得到";
            ut5.Spacing = 1;
            ut5.scale = new Vector3 (0.7f, 0.7f, 0.7f);
            ut6.text = "^CFF9815FF購買180方塊^Cffe0b8ff即可得到";
            ut6.Spacing = 1;
            ut6.scale = new Vector3 (0.7f, 0.7f, 0.7f);


            // The tier lists combine f, t and ele, so a change of element, type or fruit reaches
            // all six lists.
            uc1.text = f + "x1";
            uc1.Spacing = 1;
            uc1.scale = new Vector3 (0.45f, 0.5f, 0.7f);
            uc2.text = t + "之魂x2, " + f + "x1";
            uc2.Spacing = 1;
            uc2.scale = new Vector3 (0.45f, 0.5f, 0.7f);
            uc3.text = f + "x3, 小妖大帝(" + ele + ")x5, 全能星核Vx5,\n真．" + t + "之魂x3, 天虹石x5";
            uc3.Spacing = 1;
            uc3.scale = new Vector3 (0.45f, 0.5f, 0.7f);
            uc4.text = f + "x5, 小妖大帝(" + ele + ")x10, 全能星核Vx10,\n真．" + t + "之魂x5, 創界石x3";
            uc4.Spacing = 1;
            uc4.scale = new Vector3 (0.45f, 0.5f, 0.7f);
            uc5.text = f + "x10, 小妖大帝(" + ele + ")x13, 全能星核Vx13,\n真．" + t + "之魂x8, 創界石x6";
            uc5.Spacing = 1;
            uc5.scale = new Vector3 (0.45f, 0.5f, 0.7f);
            uc6.text = f + "x15, 小妖大帝(" + ele + ")x20, 全能星核Vx13,\n真．" + t + "之魂x8, 創界石x6, 超界石x1";
            uc6.Spacing = 1;
            uc6.scale = new Vector3 (0.45f, 0.5f, 0.7f);


            // Title meshes and their o-counterparts are written in pairs so both always show the
            // same string.
            t1.text = "八月星宿";
            o1.text = "八月星宿";
            t1.scale = new Vector3 (1.23f, 1.23f, 0f);
            o1.scale = new Vector3 (1.23f, 1.23f, 0f);
            t2.text = "充值優惠!";
            o2.text = "充值優惠!";
            t2.scale = new Vector3 (1.23f, 1.23f, 0f);
            o2.scale = new Vector3 (1.23f, 1.23f, 0f);

            // Chinese uses font size 40 and English 36.
            date.text = "活動日期:";
            date.fontSize = 40;
            date2.text = "8月21日(三)20:00 至";
            date2.fontSize = 40;
            date3.text = "9月2日(一)13:59";
            date3.fontSize = 40;

        } else {
            // English branch: the same meshes get longer strings, so the code narrows their x
            // scale and tightens spacing.
            toplabel.SendMessage ("en");
            bottomlabel.SendMessage ("en");
            toptabel.SendMessage ("en");
            bottomtabel.SendMessage ("en");

            self.text = "中";
            ot1.text = "^CFF3A00FFFrist Purchase ^CFF9815FF120 Energy Cube ^Cffe0b8ffBonus ^CF9895AFFDuring Event";
            // Spacing 0 here and −1 for the tier headings, with x scale 0.55 instead of 0.75, make
            // the longer English lines fit the space the Chinese text uses.
            ot1.Spacing = 0; 
            ot1.scale = new Vector3 (0.55f, 0.75f, 0.7f);
            // The English lists put f last and break onto a second line with \n, unlike the
            // Chinese order.
            oc1.text = "imp Emperor (" + ele + ") x10, True．All-powerful Soul x5, \n Raccontian x1, Exrealm Stone x1, " + f + " x5";
            oto1.transform.position = new Vector3 (oto1.transform.position.x, 311f, oto1.transform.position.z);
            ot2.text = "^CFF3A00FFFrist Purchase ^CFF9815FF180 Energy Cube ^Cffe0b8ffBonus ^CF9895AFFDuring Event";
            ot2.Spacing = 0;
            ot2.scale = new Vector3 (0.55f, 0.75f, 0.7f);
            oto2.transform.position = new Vector3 (oto2.transform.position.x, 252f, oto2.transform.position.z);
            oc2.text = "imp Emperor (" + ele + ") x20, True．All-powerful Soul x8, \n Raccontian King x1, Exrealm Stone x1, " + f + " x8";

            ut1.text = "^CFF9815FFPurchase 3 Energy Cubes ^Cffe0b8ffBonus";
            ut1.Spacing = -1;
            ut1.scale = new Vector3 (0.55f, 0.7f, 0.7f);
            uto1.transform.position = new Vector3 (uto1.transform.position.x, 80, uto1.transform.position.z);
            ut2.text = "^CFF9815FFPurchase 6 Energy Cubes ^Cffe0b8ffBonus";
            ut2.Spacing = -1;
            ut2.scale = new Vector3 (0.55f, 0.7f, 0.7f);
            uto2.transform.position = new Vector3 (uto2.transform.position.x, 10, uto2.transform.position.z);
            ut3.text = "^CFF9815FFPurchase 60 Energy Cubes ^Cffe0b8ffBonus";
            ut3.Spacing = -1;
            ut3.scale = new Vector3 (0.55f, 0.7f, 0.7f);
            ut4.text = "^CFF9815FFPurchase 90 Energy Cubes ^Cffe0b8ffBonus";
            ut4.Spacing = -1;
            ut4.scale = new Vector3 (0.55f, 0.7f, 0.7f);
            ut5.text = "^CFF9815FFPurchase 120 Energy Cubes ^Cffe0b8ffBonus";
            ut5.Spacing = -1;
            ut5.scale = new Vector3 (0.55f, 0.7f, 0.7f);
            ut6.text = "^CFF9815FFPurchase 180 Energy Cubes ^Cffe0b8ffBonus";
            ut6.Spacing = -1;
            ut6.scale = new Vector3 (0.55f, 0.7f, 0.7f);


            // The x scale of 0.43 against 0.45 in Chinese narrows the English reward lists
            // slightly.
            uc1.text = f + " x1";
            uc1.Spacing = 0;
            uc1.scale = new Vector3 (0.43f, 0.5f, 0.7f);
            uc2.text = f + " x1, " + t + " Soul x2";
            uc2.Spacing = 0;
            uc2.scale = new Vector3 (0.43f, 0.5f, 0.7f);
            uc3.text = f + " x3, imp Emperor (" + ele + ") x5,\nAll-Powerful Nexus V x5, True " + t + " Soul x3, Rainbow Stone x5";
            uc3.Spacing = 0;
            uc3.scale = new Vector3 (0.43f, 0.5f, 0.7f);
            uc4.text = f + " x5, imp Emperor (" + ele + ") x10,\nAll-Powerful Nexus V x10, True " + t + " Soul x5, Realm Stone x3";
            uc4.Spacing = 0;
            uc4.scale = new Vector3 (0.43f, 0.5f, 0.7f);
            uc5.text = f + " x10, imp Emperor (" + ele + ") x13,\nAll-Powerful Nexus V x13, True " + t + " Soul x8, Realm Stone x6";
            uc5.Spacing = 0;
            uc5.scale = new Vector3 (0.43f, 0.5f, 0.7f);
            uc6.text = f + " x15, imp Emperor (" + ele + ") x20, True " + t + " Soul x8,\nAll-Powerful Nexus V x13, Realm Stone x6, Exrealm Stone x1";
            uc6.Spacing = 0;
            uc6.scale = new Vector3 (0.43f, 0.5f, 0.7f);


            t1.text = "Star Mansion";
            o1.text = "Star Mansion";
            // The x scale drops to 0.9 while y stays 1.23, so the longer English titles are
            // compressed horizontally only.
            t1.scale = new Vector3 (0.9f, 1.23f, 0f);
            o1.scale = new Vector3 (0.9f, 1.23f, 0f);
            t2.text = "Exclusive Offer!";
            o2.text = "Exclusive Offer!";
            t2.scale = new Vector3 (0.9f, 1.23f, 0f);
            o2.scale = new Vector3 (0.9f, 1.23f, 0f);

            date.text = "Event Period:";
            date.fontSize = 36;
            date2.text = "21 Aug (Thu) 20:00 to";
            date2.fontSize = 36;
            date3.text = "2 Sep (Mon) 13:59 UTC+8";
            date3.fontSize = 36;
        }
    }
    // Update is called once per frame
    void Update () {

        
    }
}
