// Stand-in of the FFImageLoading.Transformations assembly (package Xamarin.FFImageLoading.Transformations, not served
// here): the one transformation the app uses. Nothing is drawn here, so it only holds its radius.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class RoundedTransformation : ITransformation
    {

        /// <summary>Corner radius of the rounded image.</summary>
        public double Radius { get; set; }
    }
}
