/// <summary>
/// Declares an empty class named person with no members.
/// </summary>
class person {

}
