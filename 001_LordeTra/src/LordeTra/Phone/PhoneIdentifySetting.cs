/*
 * Lets an operator view, add, remove and upload the images, videos and document pages held on the
 * server for the current table (NetManager.me.tableId). Start fetches the server list into
 * picDics, and LoadPhoneItems downloads each entry into one of three horizontal rows, whose widths
 * are grown and shrunk by hand as children come and go. An edit button opens edit mode, where
 * local additions collect in uploadList, removals of server items in deleteList and converted
 * document pages in docSavedList. HandleUpdateOrImport then runs a chain of callbacks, deletion
 * first and upload second, after which HandleUploadTip clears everything, calls Start again and
 * broadcasts a reset. isUploading, reset_clicked and curEditBtn gate the user actions while a
 * chain or an edit is open.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

namespace LordeTra.Phone
{
    /// <summary>
    /// Rows are addressed by index: 0 holds images, 1 videos and 2 document pages. editorBtn[0]
    /// drives rows 0 and 1 together, and any other edit button drives row 2.
    /// </summary>
    public class PhoneIdentifySetting : SettingWidget
    {
        /// <summary>
        /// Each row's RectTransform width is kept equal to its children's widths plus one spacing
        /// per child after the first, since every add and remove adjusts sizeDelta.x itself.
        /// </summary>
        public HorizontalLayoutGroup[] horizontalLayoutGroups;
        /// <summary>
        /// The edit button whose edit mode is open, or null. While it is set, that button is
        /// non-interactable and other edit buttons are refused.
        /// </summary>
        private Button curEditBtn = null;
        /// <summary>
        /// Server ids (picDics keys) of items the user removed; HandleUpdate sends their names
        /// before anything is uploaded.
        /// </summary>
        List<int> deleteList = new List<int>();
        /// <summary>
        /// Local files waiting to upload, keyed by the item's sibling index in its row. The video
        /// row adds 10000 to its keys so both rows can share one dictionary.
        /// </summary>
        Dictionary<int, string> uploadList = new Dictionary<int, string>();
        /// <summary>
        /// Set when an update or reset chain starts and cleared by a callback; it blocks adding,
        /// removing, editing and resetting.
        /// </summary>
        private bool isUploading = false;

        //删除按钮列表
        private Dictionary<int, List<Transform>> minusBtnTrans;


        public Button[] editorBtn;
        public Button resetBtn;
        public Text curTipText;
        /// <summary>
        /// Server list keyed by item id. An empty videoName puts the item in the image row (0); any
        /// other value puts it in the video row (1).
        /// </summary>
        Dictionary<int, VideoPicture> picDics;
        /// <summary>
        /// Local paths of converted document pages, uploaded once the old server items have been
        /// cleared.
        /// </summary>
        List<string> docSavedList = new List<string>();

        /// <summary>
        /// Sets the caption and drops any edit mode left over from an earlier showing.
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();
            GlobalSettingMgr.instance.captionText.text = "Phone Update";
            curEditBtn = null;
            widgetType = LeftClickSettingType.PhoneIdentify;
        }

        public override void OnChange()
        {
            base.OnChange();
            // Releases assets that are no longer referenced, such as the textures of destroyed
            // items.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Also serves as the reload step after an upload or a reset, so it rebuilds state from
        /// scratch: both removal-button lists and picDics are emptied before the list request goes
        /// out. It does not clear the rows; callers destroy the children first.
        /// </summary>
        private void Start()
        {
            if(minusBtnTrans!=null)
            {
                minusBtnTrans.Clear();
            }
            else
            {
                minusBtnTrans = new Dictionary<int, List<Transform>>();
            }
            minusBtnTrans[0] = new List<Transform>();
            minusBtnTrans[1] = new List<Transform>();

            curTipText.text = string.Empty;
            if (picDics == null)
            {
                picDics = new Dictionary<int, VideoPicture>();
            }
            else
            {
                picDics.Clear();
            }
            // The reply arrives in GetPicList, which fills picDics and starts LoadPhoneItems.
            HttpManager.me.GetPicList(1, NetManager.me.tableId.ToString(), string.Empty,
                new System.Action<bool, string, string,bool>(GetPicList));

            for (int i = 0; i < editorBtn.Length; i++)
            {
                // Each listener captures its own copy of i. RemoveAllListeners keeps repeated
                // Start calls from stacking handlers on the same button.
                int index = i;
                Button btn = editorBtn[index];
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => { HandleEditBtn(btn, index); });
            }
        }

        /// <summary>
        /// Each top-level JSON value must carry an int "id" and a string "name"; an optional
        /// "videoName" sends the entry to the video row. Ids must be unique, because Dictionary.Add
        /// throws on a repeat.
        /// </summary>
        private void GetPicList(bool status, string result, string url, bool isupload)
        {
            curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("正在获取资源...");
            if (status)
            {
                JsonData json = JsonMapper.ToObject<JsonData>(result);
                // A response with a "result" key is treated as having no list, so it returns
                // without building items and leaves the tip text showing; a reset still finishes.
                if (json.ContainsKey("result"))
                {
                    if (reset_clicked) StartCoroutine(LoadPhoneItems());
                    return;
                }
                foreach (string key in json.Keys)
                {
                    if (json[key].ContainsKey("videoName"))
                    {
                        picDics.Add((int) json[key]["id"],
                            new VideoPicture() {name = (string) json[key]["name"], videoName = (string) json[key]["videoName"]});
                    }
                    else
                    {
                        picDics.Add((int) json[key]["id"], new VideoPicture() {name = (string) json[key]["name"], videoName = string.Empty});
                    }
                }
                Debug.LogError("加载远程图片结束");
                StartCoroutine(LoadPhoneItems());
            }
            else
            {
                if (reset_clicked) StartCoroutine(LoadPhoneItems()); // a reset still finishes
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("同步资源列表出错.");
            }
        }

        /// <summary>
        /// Uses the same parsing as GetPicList, but empties picDics itself and stops there,
        /// building no items and starting no load.
        /// </summary>
        private void GetPicListUpdate(bool status, string result, string url, bool isupload)
        {
            curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("正在获取资源...");
            if (status)
            {
                JsonData json = JsonMapper.ToObject<JsonData>(result);
                if (picDics == null)
                {
                    picDics = new Dictionary<int, VideoPicture>();
                }
                else
                {
                    picDics.Clear();
                }
                foreach (string key in json.Keys)
                {
                    if (json[key].ContainsKey("videoName"))
                    {
                        picDics.Add((int)json[key]["id"],
                            new VideoPicture() { name = (string)json[key]["name"], videoName = (string)json[key]["videoName"] });
                    }
                    else
                    {
                        picDics.Add((int)json[key]["id"], new VideoPicture() { name = (string)json[key]["name"], videoName = string.Empty });
                    }
                }
                Debug.LogError("加载远程图片结束");
            }
            else
            {
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("同步资源列表出错.");
            }
        }

        /// <summary>
        /// Items are fetched one at a time, each waiting on its own WWW request, so the rows fill
        /// in picDics order. A failed download is skipped with no placeholder and no tip.
        /// </summary>
        IEnumerator LoadPhoneItems()
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/ObjDetectItem");
            foreach (KeyValuePair<int, VideoPicture> pic in picDics)
            {
                int group = string.IsNullOrEmpty(pic.Value.videoName) ? 0 : 1;
                // Example: with a base URL "B/", tableId 3 and name "a.png", the request goes to
                // "B/3/a.png".
                var path = string.Format("{0}{1}/{2}", HttpManager.me.GetUrlById(0), NetManager.me.tableId.ToString(), pic.Value.name);
                WWW www = new WWW(path);
                yield return www;
                if (string.IsNullOrEmpty(www.error) && www.isDone)
                {
                    GameObject iteminstance = Instantiate(prefab, horizontalLayoutGroups[group].transform);
                    RectTransform itemRect = iteminstance.transform as RectTransform;
                    RectTransform parentRect = horizontalLayoutGroups[group].transform as RectTransform;
                    // childCount already includes the new item, so spacing is added for every item
                    // but the first. With items 100 wide and spacing 10, the width goes 0, 100,
                    // 210, 320.
                    float spacing = horizontalLayoutGroups[group].transform.childCount > 1
                        ? horizontalLayoutGroups[group].spacing
                        : 0;
                    parentRect.sizeDelta += new Vector2(itemRect.sizeDelta.x + spacing, 0);

                    RawImage image = iteminstance.GetComponent<RawImage>();
                    image.texture = www.texture;
                    Button minusBtn = iteminstance.GetComponentInChildren<Button>();
                    // The handler receives the server id and the row, so removing this item later
                    // queues its id in deleteList. The button stays hidden until edit mode opens.
                    minusBtn.onClick.AddListener(() => { HandleMinusPhoneItem(minusBtn, pic.Key, pic.Value.name, group); });
                    minusBtn.gameObject.SetActive(false);
                    minusBtnTrans[group].Add(minusBtn.transform);
                }
            }
            curTipText.text =  "End of synchronization resource.";
            // After a reset, clients are told to refresh only once the new list has been loaded
            // here, or could not be. The flag is cleared so the next ordinary load does not
            // broadcast again.
            if (reset_clicked)
            {
                reset_clicked = false;
                var data = new JsonData();
                data["reset"] = string.Empty;
                NetManager.me.SendToClientByNet(data, -999);
            }

            prefab = null;
        }

        /// <summary>
        /// Removes an item from its row and records what must change on the server: its pending
        /// upload entry is dropped, and a server item is queued in deleteList. Items added locally
        /// pass -1 and an empty path.
        /// </summary>
        private void HandleMinusPhoneItem(Button minusBtn, int picDicIndex, string path, int group)
        {
            if(isUploading)
            {
                return;
            }
            // The sibling index is read before the item is destroyed; it is the same position
            // LoadItemExt used as the uploadList key.
            int index = minusBtn.transform.parent.GetSiblingIndex();
            minusBtnTrans[group].Remove(minusBtn.transform);
            RectTransform itemRect = minusBtn.transform.parent as RectTransform;
            RectTransform parentRect = horizontalLayoutGroups[group].transform as RectTransform;
            // The check runs before DestroyImmediate, so the count still includes this item.
            // Removing the last item resets the width to 0; any other removal subtracts the item's
            // width plus one spacing.
            if (horizontalLayoutGroups[group].transform.childCount > 1)
            {
                parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x - itemRect.sizeDelta.x - horizontalLayoutGroups[group].spacing, parentRect.sizeDelta.y);
            }
            else
            {
                parentRect.sizeDelta = new Vector2(0, parentRect.sizeDelta.y);
            }
            DestroyImmediate(minusBtn.transform.parent.gameObject);
            if (group == 1) index += 10000; // a video's key carries the offset LoadItemExt gave it
            if (uploadList.ContainsKey(index))
            {
                uploadList.Remove(index);
            }
            // Keys are sibling indices, so the keys of the items after this one move down a place.
            for (int k = index + 1; k % 10000 <= horizontalLayoutGroups[group].transform.childCount; k++)
            {
                // Example: items sit at 0, 1 and 2 with the add button at 3. Removing item 1
                // leaves childCount 3, so k runs from 2 to 3 and key 2 becomes key 1. In the video
                // row the same walk starts at 10002, and k % 10000 is compared.
                if (uploadList.ContainsKey(k)) { uploadList[k - 1] = uploadList[k]; uploadList.Remove(k); }
            }
            if (picDics.ContainsKey(picDicIndex))
            {
                // Only ids known from the server are queued; local items just disappear.
                deleteList.Add(picDicIndex);
            }
        }

        /// <summary>
        /// Opens a native open-file dialog for the given row (0 images, 1 video, 2 document) and
        /// hands the chosen paths to LoadItemExt. The allocated buffer is freed after the if, so it
        /// is released whether or not a file was picked.
        /// </summary>
        private void HandleAddPhoneItem(Button btn, int index)
        {
            if (isUploading)
            {
                return;
            }

            string filesPath = System.Environment.CurrentDirectory;
            LordeTra.OpenFileName op = new LordeTra.OpenFileName();

            // The dialog API requires structSize to equal the size of the marshalled struct.
            op.structSize = Marshal.SizeOf(op);
            op.dlgOwner = SingletonClass<FrameStateMgr>._Instance.GetMainHandle();

            if (index == 0)
            {
                op.filter = "Images File(*.jpg *.jpeg *.png)\0*.jpg;*.jpeg;*.png\0";
            }
            else if (index == 1)
            {
                op.filter = "Video File(*.mp4)\0*.mp4\0";
            }
            else if (index == 2)
            {
                op.filter = "PPT/PDF File(*.ppt *.pptx *.pdf)\0*.ppt;*.pptx;*.pdf\0";
            }
            // A 1024-character buffer of nul characters receives the chosen path or paths; maxFile
            // gives the dialog its length in characters.
            string defaultfiles = new string(new char[1024]);

            op.file = Marshal.StringToBSTR(defaultfiles);
            System.IntPtr buffer = op.file; // the walk below moves op.file; the buffer is freed at the end
            op.maxFile = defaultfiles.Length;
            op.fileTitle = new string(new char[64]);
            op.maxFileTitle = op.fileTitle.Length;

            op.initialDir = filesPath;

            op.title = "Add New Item";

            if (index == 0)
            {
                op.defExt = ".png";
            }
            else if (index == 1)
            {
                op.defExt = ".mp4";
            }
            else if (index == 2)
            {
                op.defExt = ".pdf";
            }

            // All rows use the same flag set; row 0 adds one more flag.
            op.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;

            if (index == 0)
            {
                op.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008 | 0x00000200;
            }

            if (OpenFileDialog.GetOpenFileName(op))
            {
                List<string> list = new List<string>();
                // The buffer holds nul-terminated UTF-16 strings one after another and ends with
                // an empty one. Each step skips the string's characters at 2 bytes each plus its
                // 2-byte terminator, so "C:\a" (4 characters) advances 10 bytes.
                long p = (long) op.file;
                string selected = Marshal.PtrToStringAuto(op.file);
                while (selected.Length > 0)
                {
                    list.Add(selected);
                    p += selected.Length * 2 + 2;
                    op.file = (System.IntPtr)p;
                    selected = Marshal.PtrToStringAuto(op.file);
                }

                // A single string is a full path. When row 0 returns several strings, the first is
                // taken as the folder and each of the rest as a file name in it, joined by
                // Path.Combine. Rows 1 and 2 pass the list through unchanged, and LoadItemExt uses
                // only its first entry.
                if (index > 0 || list.Count == 1)
                {
                    StartCoroutine(LoadItemExt(list.ToArray(), index));
                }
                else if (list.Count > 1)
                {
                    var files = new string[list.Count - 1];
                    for (int i = 0; i < files.Length; i++)
                    {
                        files[i] = Path.Combine(list[0], list[i + 1]);
                    }

                    StartCoroutine(LoadItemExt(files, index));
                }
            }
            Marshal.FreeBSTR(buffer);
        }

        /// <summary>
        /// index is both the row and, cast to UpdateType, the kind of item to build.
        /// </summary>
        IEnumerator LoadItemExt(string[] files,int index)
        {
            var opType = (UpdateType) index;
            switch (opType)
            {
                case UpdateType.Image:
                {
                    GameObject prefab = Resources.Load<GameObject>("Prefabs/ObjDetectItem");

                    foreach (string file in files)
                    {
                        Debug.Log("文件路径： "+file);
                        WWW image_www = new WWW("file:///" + file);

                        yield return image_www;

                        if (string.IsNullOrEmpty(image_www.error) && image_www.isDone)
                        {
                            // In edit mode the add button is the row's last child. It is read
                            // before Instantiate, because the new item becomes the last child.
                            Transform addBtn = horizontalLayoutGroups[index].transform.GetChild(horizontalLayoutGroups[index].transform.childCount -
                                                                                 1);
                            GameObject DetectItem = Instantiate(prefab, horizontalLayoutGroups[index].transform);
                            RectTransform rect = DetectItem.transform as RectTransform;
                            RectTransform parentRect = horizontalLayoutGroups[index].transform as RectTransform;
                            float spacing = horizontalLayoutGroups[index].transform.childCount > 1
                                ? horizontalLayoutGroups[index].spacing
                                : 0;
                            parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x + rect.sizeDelta.x + spacing,
                                parentRect.sizeDelta.y);
                            RawImage image = DetectItem.GetComponent<RawImage>();
                            image.texture = image_www.texture;
                            Button minusBtn = DetectItem.GetComponentInChildren<Button>();
                            minusBtn.onClick.AddListener(() => { HandleMinusPhoneItem(minusBtn, -1, string.Empty, index); });
                            minusBtn.gameObject.SetActive(true);
                            minusBtnTrans[index].Add(minusBtn.transform);

                            // Moves the add button back behind the new item so it stays at the end
                            // of the row.
                            if (addBtn != null) addBtn.SetAsLastSibling();

                            // The key is the item's sibling index, read after the add button was
                            // moved back to the end. HandleMinusPhoneItem looks the entry up by the
                            // same index, so it must be taken from the same position.
                            int key = DetectItem.transform.GetSiblingIndex();
                            if (uploadList.ContainsKey(key))
                            {
                                uploadList[key] = file;
                            }
                            else
                            {
                                uploadList.Add(key, file);
                            }
                        }
                        else
                        {
                            Debug.LogError("文件加载失败： "+file + "    message:    " + image_www.error);
                        }
                    }

                    yield break;
                }
                case UpdateType.Video:
                {
                    // Only the first chosen file is used. Nothing is loaded here; the media
                    // component starts playing from the absolute path.
                    var file = files[0];
                    GameObject prefab = Resources.Load<GameObject>("Prefabs/ObjDetectItem");
                    Transform addBtn =
                        horizontalLayoutGroups[index].transform.GetChild(horizontalLayoutGroups[index].transform
                            .childCount - 1);
                    GameObject DetectItem = Instantiate(prefab, horizontalLayoutGroups[index].transform);
                    TabletopSettingInfoMedia media = DetectItem.GetComponent<TabletopSettingInfoMedia>();
                    if (media)
                    {
                        media.SetAbsolutePathStart(file);
                        media.enabled = true;
                    }

                    RectTransform rect = DetectItem.transform as RectTransform;
                    RectTransform parentRect = horizontalLayoutGroups[index].transform as RectTransform;
                    float spacing = horizontalLayoutGroups[index].transform.childCount > 1
                        ? horizontalLayoutGroups[index].spacing
                        : 0;
                    parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x + rect.sizeDelta.x + spacing,
                        parentRect.sizeDelta.y);
                    Button minusBtn = DetectItem.GetComponentInChildren<Button>();
                    minusBtn.onClick.AddListener(() => { HandleMinusPhoneItem(minusBtn, -1, string.Empty, index); });
                    minusBtn.gameObject.SetActive(true);
                    minusBtnTrans[index].Add(minusBtn.transform);
                    if (addBtn != null) addBtn.SetAsLastSibling();
                    // Example: for the first video in a row that holds only the add button, the
                    // item ends up at index 0 after the button moves back, so its key is 10000.
                    int key = DetectItem.transform.GetSiblingIndex()+10000;
                    if (uploadList.ContainsKey(key))
                    {
                        uploadList[key] = file;
                    }
                    else
                    {
                        uploadList.Add(key, file);
                    }
                    yield break;
                }
                case UpdateType.Doc:
                {
                    string doc_file = files[0];
                    byte[] utf8_data = Encoding.UTF8.GetBytes(doc_file);
                    // doc_path serves only to take the extension.
                    string doc_path = Encoding.UTF8.GetString(utf8_data);
                    string ext = Path.GetExtension(doc_path);
                    // The copy goes to a fixed name under Profile with the source extension and
                    // overwrites any earlier copy; the converter reads this copy.
                    doc_file = System.Environment.CurrentDirectory+"/Profile/doc_temp"+ext;
                    Directory.CreateDirectory(Path.GetDirectoryName(doc_file));
                    File.Copy(files[0], doc_file, true);
                    StartCoroutine(StartParseDocFile(doc_file));
                    yield break;
                }
            }
        }

        /// <summary>
        /// Empties the document row entirely, add button included, then launches the converter that
        /// matches the extension as a hidden process writing pages into
        /// OfficeFileUpload.fileSaveDir. Any other extension leaves the row cleared and nothing
        /// more happens.
        /// </summary>
        IEnumerator StartParseDocFile(string doc_file)
        {
            OfficeFileUpload.InitAndCheck(false);
            GameObject prefab = Resources.Load<GameObject>("Prefabs/ObjDetectItem");
            RectTransform parentRect = horizontalLayoutGroups[2].transform as RectTransform;
            for (int i = parentRect.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(parentRect.GetChild(i).gameObject);
            }
            parentRect.sizeDelta = new Vector2(0, parentRect.sizeDelta.y);
            yield return new WaitForEndOfFrame();
            var ext = Path.GetExtension(doc_file);
            if (ext == ".pdf")
            {
                var pdfParser = System.Environment.CurrentDirectory + "/PDF2JPG/Pdf2Jpg.exe";
                doc_tempPath = System.Environment.CurrentDirectory + "/PDF2JPG/pdf_temp";
                if (File.Exists(pdfParser))
                {
                    // Any running converter with the same name is killed and an old status file is
                    // deleted, so the poll can only see a status written by this run.
                    var localPdfProcess = System.Diagnostics.Process.GetProcessesByName("Pdf2Jpg");
                    foreach (var lpp in localPdfProcess)
                    {
                        lpp.Kill();
                    }
                    if (File.Exists(doc_tempPath))
                    {
                        File.Delete(doc_tempPath);
                    }
                    // Polling starts before the process does, because the status file is its only
                    // completion signal.
                    StartCoroutine(WaitForDocParse(doc_tempPath));
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = pdfParser,
                        Arguments = string.Format(@"""{0}"" ""{1}""", doc_file, OfficeFileUpload.fileSaveDir),
                        UseShellExecute = false,
                        CreateNoWindow = true
                    });
                }
            }
            else if (ext == ".ppt" || ext == ".pptx")
            {
                var pptParser = System.Environment.CurrentDirectory + "/PPT2PNG/PPT2PNG.exe";
                doc_tempPath = System.Environment.CurrentDirectory + "/PPT2PNG/ppt_temp";
                if (File.Exists(pptParser))
                {
                    var localPptProcess = System.Diagnostics.Process.GetProcessesByName("PPT2PNG");
                    foreach (var lpp in localPptProcess)
                    {
                        lpp.Kill();
                    }
                    if (File.Exists(doc_tempPath))
                    {
                        File.Delete(doc_tempPath);
                    }
                    StartCoroutine(WaitForDocParse(doc_tempPath));
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = pptParser,
                        Arguments = string.Format(@"ppt ""{0}"" ""{1}""", doc_file, OfficeFileUpload.fileSaveDir),
                        UseShellExecute = false,
                        CreateNoWindow = true
                    });
                }
            }
        }
        private string doc_tempPath;
        /// <summary>
        /// Polls for the status file every 0.2 s and keeps the loading tip on screen. Once the file
        /// appears, it waits 0.5 s more before reading it. Leaving play mode ends the loop with an
        /// empty status, which is treated as failure.
        /// </summary>
        IEnumerator WaitForDocParse(string temp_path)
        {
            var status = string.Empty;
            while (Application.isPlaying)
            {
                if (File.Exists(temp_path))
                {
                    yield return new WaitForSeconds(0.5f);
                    status = File.ReadAllText(temp_path);
                    break;
                }
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("正在加载文件，请稍后...");
                yield return new WaitForSeconds(0.2f);
            }
            status = status.TrimEnd('\r');
            status = status.TrimEnd('\n');
            // Only a leading "success" is checked, so any text after it is ignored. Both branches
            // pass on every file in fileSaveDir.
            if (status.StartsWith("success"))
            {
                HandleDocCallback(true, status, Directory.GetFiles(OfficeFileUpload.fileSaveDir));
            }
            else
            {
                HandleDocCallback(false, status, Directory.GetFiles(OfficeFileUpload.fileSaveDir));
            }
        }

        /// <summary>
        /// Success loads the pages into the row. Failure ends edit mode by re-enabling curEditBtn
        /// and clearing it.
        /// </summary>
        private void HandleDocCallback(bool state, string msg, string[] files)
        {
            Debug.Log("status : " + state + "    msg:    " + msg);
            if (state)
            {
                StartCoroutine(HandlePPTLoad(files));
            }
            else
            {
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("文件解析失败.");
                curEditBtn.interactable = true;
                curEditBtn = null;
            }
        }

        /// <summary>
        /// Pages are sorted by file name and shown in string order. At most 21 pages appear
        /// (indices 0 to 20), yet every file is added to docSavedList. Their removal buttons stay
        /// hidden and are not tracked in minusBtnTrans.
        /// </summary>
        IEnumerator HandlePPTLoad(string[] files)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/ObjDetectItem");
            
            if (files != null && files.Length > 0)
            {
                System.Array.Sort(files);
                for (int i = 0; i < files.Length; i++)
                {
                    if (i > 20)
                    {
                        break;
                    }
                    WWW image_www = new WWW("file:///" + files[i]);

                    yield return image_www;

                    if (string.IsNullOrEmpty(image_www.error) && image_www.isDone)
                    {
                        GameObject DetectItem = Instantiate(prefab, horizontalLayoutGroups[2].transform);
                        RectTransform rect = DetectItem.transform as RectTransform;
                        RectTransform parentRect = horizontalLayoutGroups[2].transform as RectTransform;
                        float spacing = horizontalLayoutGroups[2].transform.childCount > 1
                            ? horizontalLayoutGroups[2].spacing
                            : 0;
                        parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x + rect.sizeDelta.x + spacing,
                            parentRect.sizeDelta.y);
                        Button minusBtn = DetectItem.GetComponentInChildren<Button>();
                        minusBtn.gameObject.SetActive(false);
                        RawImage image = DetectItem.GetComponent<RawImage>();
                        image.texture = image_www.texture;
                    }
                }
                docSavedList.AddRange(files);
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("文件加载成功.");
            }
        }

        /// <summary>
        /// Starts the server chain in a fixed order. Pending deletions go first, and
        /// HandleDeleCallback then moves on to uploads. Otherwise, when document pages are waiting,
        /// the names of all current server items are sent and HandleDocCallback continues. Failing
        /// both, it goes straight to the upload step.
        /// </summary>
        private void HandleUpdate(UpdateType op)
        {
            
            if (deleteList.Count > 0)
            {
                string files = string.Empty;
                if (deleteList.Count == 1)
                {
                    // Names are joined with '|' into one string: ids 5 and 7 named a.png and b.mp4
                    // give "a.png|b.mp4".
                    files = picDics[deleteList[0]].name;
                }
                else
                {
                    for (int i = 0; i < deleteList.Count; i++)
                    {
                        if (i != deleteList.Count - 1)
                        {
                            files += picDics[deleteList[i]].name + "|";
                        }
                        else
                        {
                            files += picDics[deleteList[i]].name;
                        }
                    }
                }
                HttpManager.me.Upload(new[] { files }, NetManager.me.tableId.ToString(), HandleDeleCallback, false);
            }
            else if (docSavedList.Count > 0)
            {
                var docs_files = string.Empty;
                var index = 0;
                // Joins every picDics entry in the same format, not only the ids in deleteList.
                foreach (var dic in picDics)
                {
                    if (index != picDics.Count - 1)
                    {
                        docs_files += dic.Value.name + "|";
                    }
                    else
                    {
                        docs_files += dic.Value.name;
                    }
                    index++;
                }
                Debug.Log("删除所有目录文件");
                HttpManager.me.Upload(new[] { docs_files }, NetManager.me.tableId.ToString(), HandleDocCallback, false);
            }
            else
            {
                HandleDeleCallback(true, string.Empty);
            }
        }

        /// <summary>
        /// A failed reply starting with "precheck" shows the text after that 8-letter prefix and
        /// one more character (for example "precheck:full" shows "full") and ends the chain. A
        /// success with an empty message uploads docSavedList, and HandleUploadTip follows.
        /// </summary>
        private void HandleDocCallback(bool status, string msg)
        {
            if (!status && msg.StartsWith("precheck"))
            {
                curTipText.text = msg.Substring(9, msg.Length - 9);
                isUploading = false;
                return;
            }

            if (status && (string.IsNullOrEmpty(msg)))
            {
                Debug.Log("上传 ppt or pdf");
                HttpManager.me.Upload(docSavedList.ToArray(), NetManager.me.tableId.ToString(), HandleUploadTip, true);
            }
        }

        /// <summary>
        /// Handles "precheck" replies the same way. After a success with an empty message, it turns
        /// uploadList into upload entries: other files go by path, and each video is paired with an
        /// image taken from its media component.
        /// </summary>
        private void HandleDeleCallback(bool status, string msg)
        {
            if(!status&&msg.StartsWith("precheck"))
            {
                curTipText.text = msg.Substring(9, msg.Length - 9);
                isUploading = false;
                return;
            }

            if (status && (string.IsNullOrEmpty(msg)))
            {
                if (uploadList.Count > 0)
                {
                    List<string> list = new List<string>();
                    foreach (var dic in uploadList)
                    {
                        string path = Path.GetDirectoryName(dic.Value);
                        string filename = Path.GetFileNameWithoutExtension(dic.Value);
                        string ext = Path.GetExtension(dic.Value);
                        if (ext != ".mp4")
                        {
                            list.Add(dic.Value);
                        }
                        else
                        {
                            Debug.Log("子物体数目： "+horizontalLayoutGroups[1].transform.childCount);
                            // key - 10000 gives the video's sibling index, so key 10002 reads
                            // child 2. The bytes from getRawData are written beside the video, and
                            // the entry becomes "dir/clip.mp4|dir/clip.png".
                            Transform child = horizontalLayoutGroups[1].transform.GetChild(dic.Key - 10000);
                            if (child)
                            {
                                var media = child.GetComponent<TabletopSettingInfoMedia>();
                                Texture2D tex;
                                string save = path + "/" + filename + ".png";
                                File.WriteAllBytes(save, media.getRawData(out tex));
                                list.Add(dic.Value + "|" + save);
                                // The texture handed out by getRawData is destroyed once its bytes
                                // are on disk.
                                Destroy(tex);
                            }
                        }
                    }
                    HttpManager.me.Upload(list.ToArray(), NetManager.me.tableId.ToString(), HandleUploadTip, true);
                }
                else
                {
                    // With nothing to upload, it goes straight to the final step, so the reload
                    // and broadcast still happen.
                    HandleUploadTip(true, string.Empty);
                }
            }
        }

        private void HandleUploadFiles()
        {
        }

        /// <summary>
        /// Every chain ends here. A success with an empty message resets the screen and state and
        /// tells clients to reset. A success with a message only shows it. A failure shows the
        /// message, and for a "precheck" failure it also lifts isUploading.
        /// </summary>
        private void HandleUploadTip(bool status, string msg)
        {
            if (status)
            {
                if (string.IsNullOrEmpty(msg))
                {
                    foreach (var layoutGroup in horizontalLayoutGroups)
                    {
                        // Children are destroyed from the last index down, because
                        // DestroyImmediate removes each one at once and shifts the later indices.
                        for (int i = layoutGroup.transform.childCount; i > 0; i--)
                        {
                            DestroyImmediate(layoutGroup.transform.GetChild(i - 1).gameObject);
                        }
                        RectTransform parentRect = layoutGroup.transform as RectTransform;
                        parentRect.sizeDelta = new Vector2(0, parentRect.sizeDelta.y);
                    }
                    curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("文件上传完成.");
                    isUploading = false;
                    uploadList.Clear();
                    deleteList.Clear();
                    docSavedList.Clear();
                    // Start runs after the lists are cleared, so the rows rebuild from the
                    // server's new list.
                    Start();
                    var data = new JsonData();
                    data["reset"] = string.Empty;
                    NetManager.me.SendToClientByNet(data, -999);
                }
                else
                {
                    curTipText.text = msg;
                }
            }
            else
            {
                if (msg.StartsWith("precheck"))
                {
                    curTipText.text = msg.Substring(9, msg.Length - 9);
                    isUploading = false;
                    return;
                }
                curTipText.text = msg;
            }
        }

        /// <summary>
        /// Opens edit mode for btn. The row 0 button places an add button in rows 0 and 1 and shows
        /// their removal buttons. Any other button places one in row 2, but only when that row is
        /// empty. Clicking the open button again does nothing.
        /// </summary>
        private void HandleEditBtn(Button btn, int index)
        {
            if (curEditBtn != btn)
            {
                if (curEditBtn != null)
                {
                    curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("请先上传资源.");
                    return;
                }
                if (isUploading||reset_clicked)
                {
                    curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("请等待上传完成.");
                    return;
                }
                if (index == 0)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        // Each add button captures its own row index for the file dialog.
                        int addIndex = j;
                        Transform transform = horizontalLayoutGroups[j].transform;
                        GameObject addItem = Instantiate(Resources.Load<GameObject>("Prefabs/ObjDetectAddBtn"), transform);
                        RectTransform rect = addItem.transform as RectTransform;
                        RectTransform parentRect = transform as RectTransform;
                        float spacing = transform.childCount > 1 ? horizontalLayoutGroups[index].spacing : 0;
                        parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x + rect.sizeDelta.x + spacing,
                            parentRect.sizeDelta.y);
                        Button addbtn = addItem.GetComponent<Button>();
                        addbtn.onClick.AddListener(() => { HandleAddPhoneItem(addbtn, addIndex); });
                        // Keeps the add button last, which LoadItemExt relies on when it reads the
                        // last child.
                        addbtn.transform.SetAsLastSibling();
                    }
                }
                else
                {
                    Transform transform = horizontalLayoutGroups[2].transform;
                    if (transform.childCount == 0)
                    {
                        GameObject addItem = Instantiate(Resources.Load<GameObject>("Prefabs/ObjDetectAddBtn"), transform);
                        RectTransform rect = addItem.transform as RectTransform;
                        RectTransform parentRect = transform as RectTransform;
                        float spacing = transform.childCount > 1 ? horizontalLayoutGroups[2].spacing : 0;
                        parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x + rect.sizeDelta.x + spacing,
                            parentRect.sizeDelta.y);
                        Button addbtn = addItem.GetComponent<Button>();
                        addbtn.onClick.AddListener(() => { HandleAddPhoneItem(addbtn, 2); });
                        addbtn.transform.SetAsLastSibling();
                    }
                }
                //删除按钮激活
                if(index==0)
                {
                    for(int k=0;k<minusBtnTrans[0].Count;k++)
                    {
                        minusBtnTrans[0][k].gameObject.SetActive(true);
                    }
                    for(int k=0;k<minusBtnTrans[1].Count;k++)
                    {
                        minusBtnTrans[1][k].gameObject.SetActive(true);
                    }
                }

                curEditBtn = btn;
                curEditBtn.interactable = false;
            }
        }

        /// <summary>
        /// Closes edit mode for editorBtn[index]. If any list holds changes, it sets isUploading
        /// and starts HandleUpdate. Otherwise edit mode is undone: removal buttons are hidden and
        /// the add buttons are destroyed.
        /// </summary>
        public void HandleUpdateOrImport(int index)
        {
            if (isUploading||reset_clicked)
            {
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("请等待上传完成.");
                return;
            }
            if (curEditBtn == null)
            {
                return;
            }
            int btnIndex = -1;
            for (int i = 0; i < editorBtn.Length; i++)
            {
                if (curEditBtn == editorBtn[i])
                {
                    btnIndex = i;
                    break;
                }
            }
            // index must match the open button; with editorBtn[1] open, a call with 0 is refused.
            if (btnIndex != index)
            {
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("请先更新已有的改动.");
                return;
            }
            curEditBtn.interactable = true;
            curEditBtn = null;

            if (uploadList.Count > 0 || deleteList.Count > 0 || docSavedList.Count > 0)
            {
                isUploading = true;
                HandleUpdate((UpdateType) index);
                return;
            }
            if (index == 0)
            {
                for (int i = 0; i < minusBtnTrans[0].Count; i++)
                {
                    minusBtnTrans[0][i].gameObject.SetActive(false);
                }
                for (int i = 0; i < minusBtnTrans[1].Count; i++)
                {
                    minusBtnTrans[1][i].gameObject.SetActive(false);
                }

                // Each row's last child is the add button HandleEditBtn placed. The width drops by
                // its width, plus spacing when other children remain, which mirrors the add.
                if (horizontalLayoutGroups[0].transform.childCount > 0)
                {
                    GameObject edititem = horizontalLayoutGroups[0].transform.GetChild(horizontalLayoutGroups[0].transform.childCount - 1).gameObject;
                    RectTransform itemRect = edititem.transform as RectTransform;
                    RectTransform parentRect = horizontalLayoutGroups[0].transform as RectTransform;
                    float spacing = horizontalLayoutGroups[0].transform.childCount > 1
                        ? horizontalLayoutGroups[0].spacing
                        : 0;
                    parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x - itemRect.sizeDelta.x - spacing, parentRect.sizeDelta.y);
                    DestroyImmediate(edititem);

                    edititem = horizontalLayoutGroups[1].transform.GetChild(horizontalLayoutGroups[1].transform.childCount - 1).gameObject;
                    itemRect = edititem.transform as RectTransform;
                    parentRect = horizontalLayoutGroups[1].transform as RectTransform;
                    spacing = horizontalLayoutGroups[1].transform.childCount > 1
                        ? horizontalLayoutGroups[1].spacing
                        : 0;
                    parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x - itemRect.sizeDelta.x - spacing, parentRect.sizeDelta.y);
                    DestroyImmediate(edititem);
                }
            }
            else if (index == 1 && horizontalLayoutGroups[2].transform.childCount > 0)
            {
                GameObject edititem = horizontalLayoutGroups[2].transform.GetChild(horizontalLayoutGroups[2].transform.childCount - 1).gameObject;
                RectTransform itemRect = edititem.transform as RectTransform;
                RectTransform parentRect = horizontalLayoutGroups[2].transform as RectTransform;
                float spacing = horizontalLayoutGroups[2].transform.childCount > 1
                    ? horizontalLayoutGroups[2].spacing
                    : 0;
                parentRect.sizeDelta = new Vector2(parentRect.sizeDelta.x - itemRect.sizeDelta.x - spacing, parentRect.sizeDelta.y);
                DestroyImmediate(edititem);
            }
        }

        private void OnDestroy()
        {
            Resources.UnloadUnusedAssets();
            // Stops polling and loading coroutines, so none of them touch destroyed rows.
            StopAllCoroutines();
        }

        private bool reset_clicked = false;
        /// <summary>
        /// Refused while a chain or reset is running. Otherwise it closes edit mode, clears every
        /// row and asks NetManager to restore the default files; ResetCallback then reloads. Both
        /// flags are set first, so every other action is blocked until the reload.
        /// </summary>
        public void HandleResetBtnClick()
        {
            if (isUploading||reset_clicked)
            {
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("请等待上传结束.");
                return;
            }
            if (curEditBtn != null)
            {
                curEditBtn.interactable = true;
            }
            curEditBtn = null;
            foreach (var layoutGroup in horizontalLayoutGroups)
            {
                for (int i = layoutGroup.transform.childCount; i > 0; i--)
                {
                    DestroyImmediate(layoutGroup.transform.GetChild(i - 1).gameObject);
                }
                RectTransform parentRect = layoutGroup.transform as RectTransform;
                parentRect.sizeDelta = new Vector2(0, parentRect.sizeDelta.y);
            }
            reset_clicked = true;
            isUploading = true;
            NetManager.me.SetDefaultFiles(null,true,ResetCallback);
        }

        /// <summary>
        /// Lifts isUploading once the reload request has gone out. reset_clicked stays set until
        /// LoadPhoneItems finishes.
        /// </summary>
        private void ResetCallback()
        {
            uploadList.Clear();
            deleteList.Clear();
            docSavedList.Clear();
            Start();
            isUploading = false;
        }

        /// <summary>
        /// Refused while uploading or while edit mode is open. No callback is passed, so the rows
        /// are not reloaded here.
        /// </summary>
        public void HandleSetDefaultClick()
        {
            if (isUploading)
            {
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("请等待上传结束.");
                return;
            }
            if (curEditBtn != null)
            {
                curTipText.text = SingletonClass<PQLocalizationMgr>._Instance.GetText("请先上传文件.");
                return;
            }
            NetManager.me.SetDefaultFiles("setdefaultfiles",true,null);
        }
    }
}
