using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// カーソルを変更するコンポーネント
/// </summary>
public class CursorSwitcher : MonoBehaviour
{
    #region Public properties
    /// <summary>
    /// シングルトンインスタンス
    /// </summary>
    /// <value>The Instance.</value>
    public CursorSwitcher Instance
    {
        // The first switcher to ask becomes the instance; a later one sees it and Awake
        // destroys the later one.
        get
        {
            if (_instance == null)
            {
                _instance = this;
            }

            return _instance;
        }
    }
    #endregion

    #region Public Editor assigned value fields
    /// <summary>
    /// The default cursor.
    /// </summary>
    public Texture2D DefaultCursor;

    /// <summary>
    /// The grab cursor.
    /// </summary>
    public Texture2D GrabCursor;

    /// <summary>
    /// The pointer cursor.
    /// </summary>
    public Texture2D PointerCursor;

    /// <summary>
    /// The default hotspot of the cursor.
    /// </summary>
    public Vector2 DefaultCursorHotspot = Vector2.zero;

    /// <summary>
    /// The hotspot of the grab cursor.
    /// </summary>
    public Vector2 GrabCursorHotspot = Vector2.zero;

    /// <summary>
    /// The hotspot of the pointer cursor.
    /// </summary>
    public Vector2 PointerCursorHotspot = Vector2.zero;

    /// <summary>
    /// The grab cursor tags.
    /// </summary>
    public string[] GrabCursorTags;

    /// <summary>
    /// The pointer cursor tags.
    /// </summary>
    public string[] PointerCursorTags;
    #endregion

    #region Private variable fields
    /// <summary>
    /// The instance.
    /// </summary>
    private static CursorSwitcher _instance;

    /// <summary>
    /// The last game object.
    /// </summary>
    private GameObject _lastGameObject;

    /// <summary>
    /// The candidate game object.
    /// </summary>
    private GameObject _candidateGameObject;

    /// <summary>
    /// All tags.
    /// </summary>
    private string[] _allTags;

    /// <summary>
    /// The candidate tag.
    /// </summary>
    private string _candidateTag;
    #endregion

    #region MonoBehaviour messages
    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        if (Instance != this) Destroy(gameObject);

        DontDestroyOnLoad(gameObject);

        // 探索用にカーソルのタグを統合したものを作っておく
        _allTags = new string[GrabCursorTags.Length + PointerCursorTags.Length];
        // Grab tags come first, then pointer tags, so the hierarchy search meets each level's grab
        // tags before its pointer tags.
        GrabCursorTags.CopyTo(_allTags, 0);
        PointerCursorTags.CopyTo(_allTags, GrabCursorTags.Length);
    }


    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        // Puts the grab hotspot at the texture centre, e.g. a 32 by 32 texture gives (16, 16);
        // this overrides any hotspot set in the editor.
        GrabCursorHotspot = new Vector2(GrabCursor.width / 2, GrabCursor.height / 2);

        // The pointer hotspot is also fixed here and replaces the editor value.
        PointerCursorHotspot = new Vector2(7f, 3f);
    }


    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        // マウスのRayからゲームオブジェクトを探し出す
        var pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;
        var list = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, list);
        _candidateGameObject = null;
        // Only the first raycast hit is used, so the topmost object decides the cursor.
        if (list.Count > 0) _candidateGameObject = list[0].gameObject;

        // 探し出したゲームオブジェクトを評価する
        CheckCandidateObject(_candidateGameObject);
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Checks the candidate object.
    /// </summary>
    /// <param name="candidateObject">Candidate object.</param>
    private void CheckCandidateObject(GameObject candidateObject)
    {
        // 内容に変化がなければ何もしない
        if (candidateObject == _lastGameObject) return;

        // 見つけたゲームオブジェクトを覚えておいて、変化するたびに作業する
        _lastGameObject = candidateObject;

        // 対象なし
        if (candidateObject == null)
        {
            SetDefaultCursor();
            return;
        }

        // タグからカーソルを選ぶ
        // ヒエラルキーを遡ってタグを探す（子供にコンポーネントがしまわれてる場合もありえそうなので）
        _candidateTag = SearchHierarchyForTag(candidateObject, _allTags);

        // ポインター
        if (Array.Exists(PointerCursorTags, s => s == _candidateTag))
            SetPointerCursor();

            // 移動
        else if (Array.Exists(GrabCursorTags, s => s == _candidateTag))
            SetGrabCursor();

            // デフォルト
        else
            SetDefaultCursor();
    }


    /// <summary>
    /// Searchs the hierarchy for tag.
    /// </summary>
    /// <returns>The hierarchy for tag.</returns>
    /// <param name="go">Go.</param>
    /// <param name="tags">Tags.</param>
    private string SearchHierarchyForTag(GameObject go, string[] tags)
    {
        for (var transform = go.transform; transform != null; transform = transform.parent)
        {
            foreach (var tag in tags)
            {
                if (transform.tag == tag)
                {
                    // タグを返す
                    return tag;
                }
            }
        }

        // No tagged ancestor gives null, which matches neither list and leads to the default
        // cursor.
        return null;
    }


    /// <summary>
    /// Sets the default cursor.
    /// </summary>
    private void SetDefaultCursor()
    {
        Cursor.SetCursor(DefaultCursor, DefaultCursorHotspot, CursorMode.Auto);
        // Only the default path makes the cursor visible; the other two leave visibility as it
        // was.
        Cursor.visible = true;
    }


    /// <summary>
    /// Sets the pointer cursor.
    /// </summary>
    private void SetPointerCursor()
    {
        Cursor.SetCursor(PointerCursor, PointerCursorHotspot, CursorMode.Auto);
    }


    /// <summary>
    /// Sets the grab cursor.
    /// </summary>
    private void SetGrabCursor()
    {
        Cursor.SetCursor(GrabCursor, GrabCursorHotspot, CursorMode.Auto);
    }
    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus == false)
        {
            // Losing focus resets to the system cursor; _lastGameObject is kept, so the custom
            // cursor returns only after the hovered object changes.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
    #endregion
}
