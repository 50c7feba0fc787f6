namespace Kitty.Social.Contacts {
	using System;
	using System.Collections.Generic;

	using gs.data;

	/// <summary>
	/// Structure representing display information for a contact
	/// </summary>
	public class DisplayInfo {
		/// <summary>
		/// The path to the name.
		/// </summary>
		private const string NAME_PATH = "name";

		/// <summary>
		/// The path to the image URI.
		/// </summary>
		private const string IMAGE_URI_PATH = "img";

		/// <summary>
		/// Initializes a new instance of the <see cref="Kitty.Social.Contacts.DisplayInfo"/> class.
		/// </summary>
		public DisplayInfo() {}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the an URI to the picture if the picture is dynamic.
		/// </summary>
		/// <value>The image URI.</value>
		public string ImageUri { get; set; }

		/// <summary>
		/// Gets or sets the image asset identifier if the picture is static.
		/// </summary>
		/// <value>The image asset identifier.</value>
		public string ImageAssetId { get; set; }

		/// <summary>
		/// Gets a new DisplayInfo object based on the specified JSON object.
		/// </summary>
		/// <returns>A DisplayInfo object with values from the JSON object.</returns>
		/// <param name="json">The JSON object to parse.</param>
		public static DisplayInfo FromJson(object json) {
			try {
				DisplayInfo result = new DisplayInfo();

				// Any failure while reading is rethrown as ArgumentException for json, with the
				// original error kept as the inner exception.
				result.Name = Data.Get<string>(json,NAME_PATH);
				// ImageAssetId is neither read here nor written by ToJson, so it does not survive
				// a round trip.
				result.ImageUri = Data.Get<string>(json,IMAGE_URI_PATH);

				return result;
			}catch(Exception e) {
				throw new ArgumentException("Invalid JSON","json",e);
			}
		}

		/// <summary>
		/// Returns a JSON object representing this object.
		/// </summary>
		/// <returns>The JSON.</returns>
		public object ToJson() {
			Dictionary<string,object> result = new Dictionary<string, object>();

			// Both keys are always written, with null values when the properties are unset.
			result.Add(NAME_PATH, Name);
			result.Add(IMAGE_URI_PATH, ImageUri);

			return result;
		}
	}
}
