using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Shows a long list with a few pooled cells: initPool copies ElementPrefab into the grid of the scroll view, and each cell
// shows the data item at its place through the OnCellUpdate callback; as the view scrolls, the cells that leave one end are
// moved to the other and handed the items that come into view.
public class UIScrollModule : MonoBehaviour
{
    public delegate void OnCellUpdate(GameObject go, object data);

    public class Cell
    {
    }

    public UIScrollView _scrollView;
    public UIWrapContent _listGrid;
    public UIPanel scrollViewPanel;
    public GameObject ElementPrefab;
    // Where the cells not in use wait; the grid itself when not set.
    public Transform poolObject;
    [HideInInspector]
    public List<GameObject> elementPool = new List<GameObject>();

    private List<object> _dataList = new List<object>();
    private OnCellUpdate _onCellUpdate;
    private int _columns = 1;
    private int _first;
    private Vector3 _startPosition;

    // Makes count cells plus bufferLines spare lines of columns cells each.
    public IEnumerator initPool(int count, OnCellUpdate onCellUpdate, int columns = 1, int bufferLines = 2)
    {
        ClearPool();
        _onCellUpdate = onCellUpdate;
        _columns = Mathf.Max(1, columns);
        _startPosition = _scrollView.transform.localPosition;
        int size = count + bufferLines * _columns;
        for (int i = 0; i < size; i++)
        {
            GameObject cell = NGUITools.AddChild(_listGrid.gameObject, ElementPrefab);
            cell.name = "Cell " + i;
            elementPool.Add(cell);
        }
        RefreshDisplayData();
        yield return null;
    }

    public void SetDataList(List<object> dataList)
    {
        _dataList = dataList ?? new List<object>();
        RefreshList();
    }

    // Back to the top of the list, every cell shown anew.
    public void RefreshList()
    {
        _scrollView.ResetPosition();
        _first = 0;
        RefreshDisplayData();
    }

    // The cells show their items again (the items may have changed).
    public void RefreshDisplayData()
    {
        for (int i = 0; i < elementPool.Count; i++)
        {
            GameObject cell = elementPool[i];
            int index = _first + i;
            bool used = index < _dataList.Count;
            cell.transform.SetParent(used || poolObject == null ? _listGrid.transform : poolObject, false);
            cell.SetActive(used);
            if (!used) continue;
            int line = index / _columns, column = index % _columns, size = _listGrid.itemSize;
            cell.transform.localPosition = IsVertical ? new Vector3(column * size, -line * size, 0f) : new Vector3(line * size, -column * size, 0f);
            if (_onCellUpdate != null) _onCellUpdate(cell, _dataList[index]);
        }
    }

    public void ClearGrid()
    {
        ClearPool();
        _dataList = new List<object>();
    }

    public void AddScrollRect()
    {
        _scrollView.AddScrollRect();
    }

    private bool IsVertical
    {
        get { return _scrollView.movement == UIScrollView.Movement.Vertical; }
    }

    private void ClearPool()
    {
        foreach (GameObject cell in elementPool) Destroy(cell);
        elementPool.Clear();
        _first = 0;
    }

    private void LateUpdate()
    {
        if (elementPool.Count == 0 || _listGrid.itemSize <= 0) return;
        Vector3 moved = _scrollView.transform.localPosition - _startPosition;
        int line = Mathf.FloorToInt((IsVertical ? moved.y : -moved.x) / _listGrid.itemSize);
        int lines = (_dataList.Count + _columns - 1) / _columns, poolLines = elementPool.Count / _columns;
        int first = Mathf.Clamp(line, 0, Mathf.Max(0, lines - poolLines)) * _columns;
        if (first == _first) return;
        _first = first;
        RefreshDisplayData();
    }
}
