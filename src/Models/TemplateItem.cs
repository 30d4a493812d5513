/*
 * Wraps a value of any type together with a template kind and an index.
 */
using System;

namespace MivoVan.Models
{
    public class TemplateItem<T> : ITemplate
    {
        public TempletEnum Type { get; set; }
        public T Value { get; set; }
        public int Index { get; set; }
    }
}
