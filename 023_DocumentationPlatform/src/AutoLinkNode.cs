using System.Diagnostics.CodeAnalysis;

namespace DocumentationPlatform;

/// <summary>
/// A node in a tree of nodes for auto-linking.
/// </summary>
[SuppressMessage("Maintainability", "CA1508: dead conditional code", Justification = "False positive; we do check null here.")]
public sealed class AutoLinkNode
{
     /// <summary>
     /// Gets the root node.
     /// </summary>
     public static AutoLinkNode Root => new('\0');

     /// <summary>
     /// Kept sorted and indexed in step with _nextNodes, because lookups use Array.BinarySearch and
     /// index both arrays with the same result.
     /// </summary>
     private char[] _nextChars;
     private AutoLinkNode[] _nextNodes;

     /// <summary>
     /// Initializes a new instance of the <see cref="AutoLinkNode"/> class.
     /// </summary>
     /// <param name="c">The char the node represents.</param>
     private AutoLinkNode(char c)
     {
          Character = c;
     }

     /// <summary>
     /// Gets a value indicating whether this node is a root node or not.
     /// </summary>
     public bool IsRoot => Character == '\0';

     /// <summary>
     /// Gets the char that this node represents.
     /// </summary>
     public char Character { get; }

     /// <summary>
     /// Gets the next child nodes of this node.
     /// </summary>
     public IEnumerable<AutoLinkNode> Next
     {
          get
          {
               AutoLinkNode[] next = _nextNodes;
               if (next == null)
               {
                    yield break;
               }

               for (int i = 0; i < next.Length; i++)
               {
                    yield return next[i];
               }
          }
     }

     /// <summary>
     /// Gets the value of this node, i.e. the target of the auto-link, if any.
     /// </summary>
     public Content? Target { get; private set; }

     /// <inheritdoc />
     public override string ToString()
     {
          if (IsRoot)
          {
               // The '\0' character marks the root, so a word that contains '\0' would produce a
               // node that also reports IsRoot.
               return "Root…";
          }

          string s = string.Empty;
          if (_nextChars != null)
          {
               s = "…";
          }

          if (Target != null)
          {
               s = "*" + s;
          }

          return $"…{Character}{s}";
     }

     /// <summary>
     /// Inject a new word to be auto-linked target.
     /// </summary>
     /// <remarks>
     /// Calling this method on any node that is not the root node will throw an
     /// <see cref="InvalidOperationException"/>.
     /// </remarks>
     /// <param name="text">The text to auto-link.</param>
     /// <param name="target">The target of the auto-link.</param>
     /// <exception cref="InvalidOperationException">
     /// This method may only be called on a root node.
     /// </exception>
     public void Inject(string text, Content target)
     {
          if (!IsRoot)
          {
               throw new InvalidOperationException("The Inject(text, target) method may only be called on root nodes.");
          }

          if (string.IsNullOrWhiteSpace(text))
          {
               return;
          }

          Inject(text, 0, target);
     }

     private void Inject(string text, int charIndex, Content target)
     {
          if (charIndex == text.Length)
          {
               // When several targets share the same text, the first one injected wins.
               Target ??= target;
               return;
          }

          // Important: the incomplete auto-link automatic truncation algorithm uses a case-insenstive search. This means
          // that we should not inject both the same upper and lower case character into the tree. In that case, we
          // should only inject the upper-case version.
          char ch0 = text[charIndex];
          // Keys are upper-cased so that both lookups ignore case. The node still keeps the
          // original character ch0 for display.
          char ch = char.ToUpperInvariant(ch0);

          if (_nextChars == null)
          {
               _nextChars = new[] { ch };
               _nextNodes = new[] { new AutoLinkNode(ch0) };
               _nextNodes[0].Inject(text, charIndex + 1, target);
               return;
          }

          int i = Array.BinarySearch(_nextChars, ch);
          if (i >= 0)
          {
               _nextNodes[i].Inject(text, charIndex + 1, target);
               return;
          }

          // A negative BinarySearch result is the bitwise complement of the insertion point, so
          // flipping it here keeps _nextChars sorted.
          i = ~i;
          _nextChars = Put(_nextChars, i, ch);
          _nextNodes = Put(_nextNodes, i, new AutoLinkNode(ch0));
          _nextNodes[i].Inject(text, charIndex + 1, target);
     }

     /// <summary>
     /// Returns a new array that is one longer, with item at index and later elements shifted
     /// right. For example, inserting 'C' at index 1 into [A,D] gives [A,C,D].
     /// </summary>
     private static T[] Put<T>(T[] array, int index, T item)
     {
          int length = array.Length;

          if (index < 0)
          {
               throw new IndexOutOfRangeException("index must be larger than or equal to zero");
          }

          if (index > length)
          {
               throw new IndexOutOfRangeException("index must be smaller than or equal to the length of the array.");
          }

          Array.Resize(ref array, length + 1);
          if (index < length)
          {
               Array.Copy(array, index, array, index + 1, length - index);
          }

          array[index] = item;

          return array;
     }

     /// <summary>
     /// Attempt to match the specified text against the existing nodes to find a target.
     /// </summary>
     /// <remarks>
     /// Calling this method on any node that is not the root node will throw an
     /// <see cref="InvalidOperationException"/>.
     /// </remarks>
     /// <param name="text">The text to match.</param>
     /// <param name="start">The index to start matching at.</param>
     /// <param name="end">If a target is found, the index where the match ends (exclusive).</param>
     /// <param name="target">If a target is found, the target of the match.</param>
     /// <returns><see langword="true"/> if a target was found; <see langword="false"/> if no target was found.</returns>
     /// <exception cref="InvalidOperationException">
     /// This method may only be called on a root node.
     /// </exception>
     public bool FindMatch(string text, int start, out int end, out Content? target)
     {
          if (!IsRoot)
          {
               throw new InvalidOperationException("The FindMatch() method may only be called on root nodes.");
          }

          // -1 is the starting value, so that any real match passes the "index < end" check in the
          // recursive overload.
          end = -1;
          target = null;

          if (_nextChars == null)
          {
               return false;
          }

          // Throws if start is outside the text. Callers must pass start < text.Length.
          char ch = char.ToUpperInvariant(text[start]);
          int index = Array.BinarySearch(_nextChars, ch);
          if (index < 0)
          {
               return false;
          }

          // end comes back as the index of the last matched character, so it is inclusive, not
          // exclusive as the XML doc says.
          target = _nextNodes[index].FindMatch(text, start, ref end);
          return target != null;
     }

     private Content? FindMatch(string text, int index, ref int end)
     {
          // Tries the longer continuation first, so "ABC" wins over "AB" when both are known
          // words.
          if (_nextNodes != null &&
               index < text.Length - 1)
          {
               var ch = char.ToUpperInvariant(text[index + 1]);
               int i = Array.BinarySearch(_nextChars, ch);
               if (i >= 0)
               {

                    Content? nextContent = _nextNodes[i].FindMatch(text, index + 1, ref end);
                    if (nextContent != null)
                    {
                         return nextContent;
                    }
               }
          }

          if (Target == null)
          {
               return null;
          }

          // A match is rejected when the next character is a letter or digit, so a word is never
          // linked in the middle of a longer word. For example, "cat" inside "cats" is not linked,
          // but "cat." is.
          if (index < text.Length - 1)
          {
               char ch = text[index + 1];
               if (char.IsLetter(ch))
               {
                    return null;
               }

               if (char.IsDigit(ch))
               {
                    return null;
               }
          }

          // prevent overlapping matches -- only use the longest one.
          if (index < end)
          {
               return null;
          }

          end = index;
          return Target;
     }
}
