/*
 * None is declared last, so it is 4, and the default value 0 is Cat.
 */
namespace Kitty.DataModel
{
    public enum CharacterType
    {
        Cat,
        Animal,
        Kitten,
        Prop,
        None
    }
}
