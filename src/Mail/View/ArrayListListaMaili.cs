/*
 * Declares an ArrayList subtype that adds no members of its own.
 */
using System.Collections;


namespace PriveTec.ZK.StronaInternetowa.Mail.View {
    internal class ArrayListListaMaili : ArrayList {
    }
}
