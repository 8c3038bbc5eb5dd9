using System;
using System.Text;

/// <summary>
/// Extensions for easier usage of enums
/// </summary>
public static class ExtensionsEnum {
    /// <summary>
    /// Returns the next or previous value of an enum
    /// </summary>
    /// <typeparam name="T">The enum type</typeparam>
    /// <param name="src">The current enum value</param>
    /// <param name="forward">True if to return the next value, false if to return the previous</param>
    /// <returns>The next or previous value</returns>
    public static T Next< T >( this T src, bool forward ) where T : struct {
        if ( typeof( T ).IsEnum == false ) { throw new ArgumentException( String.Format( "ExtensionsEnum | Next | Argumnent {0} is not an Enum", typeof( T ).FullName ) ); }

        // Values come back sorted by their underlying number, so duplicate-valued names collapse
        // to the first index found.
        var destination = (T[]) Enum.GetValues( src.GetType() );

        if ( forward ) {
            // An undefined value gives index -1, so forward returns the first element and backward
            // wraps to the last.
            int locationId = Array.IndexOf<T>( destination, src ) + 1;
            if ( destination.Length != locationId ) {
                return destination[ locationId ];
            }
            // Stepping past the last value wraps around to the first.
            return destination[ 0 ];
        } else {
            int locationId = Array.IndexOf<T>( destination, src ) - 1;
            if ( locationId >= 0 ) {
                return destination[ locationId ];
            }
            return destination[ destination.Length - 1 ];
        }
    }

    /// <summary>
    /// Formats the value of an enum into a string with only the enum name, no value, adds spaces between words
    /// </summary>
    /// <param name="value">The value to format</param>
    /// <returns>The formatted string</returns>
    public static string ToStringFormatted( this Enum value ) {
        // Flag combinations format as "A, B", so their spaces and commas pass through.
        string str = value.ToString();

        var sb = new StringBuilder();
        for ( int i = 0; i < str.Length; i++ ) {
            var character = str[ i ];
            // Every capital after the first letter gets a space, so "HTTPServer" becomes "H T T P
            // Server".
            if ( i > 0 && char.IsUpper( character ) ) { sb.Append( ' ' ); }
            sb.Append( character );
        }

        return sb.ToString();
    }
}
