using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Types
{
  public static class TypeExtensions
  {
    /// <summary>
    /// Gets whether the specified type has the given attribute defined
    /// </summary>
    public static bool HasAttribute<TAttribute>( this Type type, bool inherit=false )
    {
      if( type == null )
      {
        throw new ArgumentNullException( "type" );
      }
      return type.IsDefined( typeof( TAttribute ), inherit );
    }

    /// <summary>
    /// Gets an IEnumerable of objects of type TAttribute defined on the specified type.
    /// </summary>
    public static IEnumerable<TAttribute> GetAttributes<TAttribute>( this Type type, bool inherit=false )
    {
      // This throws ArgumentNullException for a null type, and so GetAttribute and HasAttribute do
      // too.
      if( type == null )
      {
        throw new ArgumentNullException( "type" );
      }
      return type.GetCustomAttributes( typeof( TAttribute ), inherit ).OfType<TAttribute>();
    }

    /// <summary>
    /// Gets the first attribute defined on the type of the specified attribute type, if any.
    /// </summary>
    public static TAttribute GetAttribute<TAttribute>( this Type type, bool inherit=false )
    {
      // Returns default(TAttribute), null for class types, when none is defined. With several, the
      // first is whichever reflection lists first.
      return type.GetAttributes<TAttribute>( inherit ).FirstOrDefault();
    }
  }
}
