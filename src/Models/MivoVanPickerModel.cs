namespace MivoVan.Models
{
    /// <summary>
    /// A picker item: Name is shown, Value is stored. Two items with the same Value are equal, so
    /// a newly built item selects the matching entry of a picker's list.
    /// </summary>
    public class MivoVanPickerModel
    {
        public string Name { get; set; }

        public int Value { get; set; }

        public override bool Equals(object obj) => obj is MivoVanPickerModel other && other.Value == Value;

        public override int GetHashCode() => Value;

        public override string ToString() => Name;
    }
}
