using System.Text;

namespace ObvaVex.Utils
{
    /// <summary>Builds lines of text, each indented by the current level.</summary>
    public class TextBuilder
    {
        private const string IndentText = "    ";
        private readonly StringBuilder builder = new StringBuilder();
        private int level;

        /// <summary>Indents the next lines one level more.</summary>
        public void Indent() => level++;

        /// <summary>Indents the next lines one level less.</summary>
        public void Outdent()
        {
            if (level > 0)
                level--;
        }

        /// <summary>Appends an empty line.</summary>
        public void AppendLine() => builder.AppendLine();

        /// <summary>Appends <paramref name="text"/> as a line at the current level.</summary>
        public void AppendLine(string text)
        {
            for (int i = 0; i < level; i++)
                builder.Append(IndentText);
            builder.AppendLine(text);
        }

        public override string ToString() => builder.ToString();
    }
}
