using UnityEngine;

/// <summary>
/// A card of the task list dialog.
/// </summary>
public interface ITaskListItem
{
    GameObject GetGameObject();

    void SetDialog(TaskListDialogController dialog);

    void Clean();
}
