/*
 * Stand-in for the CoreAudioApi library over Windows Core Audio, a COM device interface that does
 * not exist here: one default playback device, the same for every enumerator, that holds its
 * master volume level. Only the members that the program calls.
 */
namespace CoreAudioApi
{
	public enum EDataFlow { eRender }

	public enum ERole { eMultimedia }

	public class MMDeviceEnumerator
	{
		static readonly MMDevice	defaultDevice		=	new MMDevice ();

		public MMDevice GetDefaultAudioEndpoint (EDataFlow dataFlow, ERole role) {
			return defaultDevice;
		}
	}

	public class MMDevice
	{
		public AudioEndpointVolume	AudioEndpointVolume	{ get; private set; }

		internal MMDevice () {
			AudioEndpointVolume	= new AudioEndpointVolume ();
		}
	}

	public class AudioEndpointVolume
	{
		public float			MasterVolumeLevelScalar	{ get; set; }
	}
}
