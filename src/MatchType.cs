/// <summary>
/// The three kinds of match, sent in packets as ints: Normal 0, Challenge 1, Training 2.
/// </summary>
public enum MatchType { Normal, Challenge, Training }
