/// <summary>Where a picture or text is shared: the chooser (General, Email) or one app.</summary>
public enum sharingMethods
{
    General,
    Email,
    Facebook,
    Twitter,
    Whatsapp,
    Puzzle
}
