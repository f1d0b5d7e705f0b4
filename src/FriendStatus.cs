// A friend's status; a higher value sorts first in the friends list (FriendElement.FindPosition).
public enum FriendStatus { Offline, InGame, Online }
