// Stand-in for the vendor's audio tool-page library (not available): the ten pages DubToolPage
// builds, as empty WPF pages. DubToolPage itself is never navigated to.
using System.Windows.Controls;

namespace HaoYiXunAudioDLL
{
    public class ToAudioPage : Page
    {
        public ToAudioPage(Frame host)
        {
        }
    }

    public class FormatConvertPage : Page
    {
        public FormatConvertPage(Frame host)
        {
        }
    }

    public class QualityChange : Page
    {
        public QualityChange(Frame host)
        {
        }
    }

    public class AccompanimentSeparate : Page
    {
    }

    public class CropPage : Page
    {
    }

    public class MergePage : Page
    {
    }

    public class VoiceChangePage : Page
    {
    }

    public class NoiseReductionPage : Page
    {
    }

    public class ToVideoPage : Page
    {
    }

    public class VolumeChangePage : Page
    {
    }
}
