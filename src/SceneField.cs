using System;

// A scene chosen in the inspector, by its name.
[Serializable]
public class SceneField
{
    public string SceneName;
}
