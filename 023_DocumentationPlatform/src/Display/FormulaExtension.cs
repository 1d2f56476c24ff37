using DocumentationPlatform.Display;
using Markdig;
using Markdig.Renderers;
using Markdig.Renderers.Html;

namespace DocumentationPlatform.Display
{
    /// <summary>
    /// Markdig extension for formula-aware rendering.
    /// Replaces the default math renderers so that formulas deliver
    /// Presentation MathML for client-side rendering.
    /// </summary>
    internal sealed class FormulaExtension : IMarkdownExtension
    {
        public void Setup(MarkdownPipelineBuilder pipeline)
        {
            // Nothing to configure
        }

        public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
        {
            var htmlRenderer = renderer as HtmlRenderer;
            // Only HTML output is handled; other renderers keep their default math handling.
            if (htmlRenderer == null)
                return;

            // Remove Markdig's built-in math renderers
            htmlRenderer.ObjectRenderers.RemoveAll(existing =>
                existing is Markdig.Extensions.Mathematics.HtmlMathInlineRenderer);
            // The built-in renderers are removed first; otherwise they would stay registered and
            // could still handle math nodes.
            htmlRenderer.ObjectRenderers.RemoveAll(existing =>
                existing is Markdig.Extensions.Mathematics.HtmlMathBlockRenderer);

            // Insert our MathML renderers at the front
            htmlRenderer.ObjectRenderers.Insert(0, new FormulaInlineRenderer());
            // Inserted after the inline renderer, so the block renderer ends up first and both
            // come before any generic renderer that could claim a math node.
            htmlRenderer.ObjectRenderers.Insert(0, new FormulaBlockRenderer());
        }
    }

    /// <summary>
    /// Renders an inline formula as Presentation MathML, using the character
    /// count of the fence to determine display style versus inline style.
    /// </summary>
    internal sealed class FormulaInlineRenderer : HtmlObjectRenderer<Markdig.Extensions.Mathematics.MathInline>
    {
        protected override void Write(HtmlRenderer renderer, Markdig.Extensions.Mathematics.MathInline node)
        {
            // A fence of two or more characters (as in "$$x$$") renders in display style, and a
            // single character renders inline.
            var style = node.DelimiterCount >= 2 ? FormulaStyle.Display : FormulaStyle.Inline;
            // Content is taken verbatim from the node; all escaping happens inside the converter.
            renderer.Write(FormulaMarkup.Convert(node.Content.ToString(), style));
        }
    }

    /// <summary>
    /// Renders a display formula as Presentation MathML.
    /// </summary>
    internal sealed class FormulaBlockRenderer : HtmlObjectRenderer<Markdig.Extensions.Mathematics.MathBlock>
    {
        protected override void Write(HtmlRenderer renderer, Markdig.Extensions.Mathematics.MathBlock node)
        {
            // The lines between the fences make up the formula; the math element is its own block.
            renderer.EnsureLine();
            renderer.Write(FormulaMarkup.Convert(node.Lines.ToString(), FormulaStyle.Block));
            renderer.WriteLine();
        }
    }
}
