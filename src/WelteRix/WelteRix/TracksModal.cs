/*
 * Builds a modal page with one row of controls per score part (instrument preset, volume, pan,
 * solo, mute, show), plus a picker that chooses the audio output. The constructor reads each
 * part's current settings from the score viewer's data reader into six parallel control lists,
 * indexed the same as scoreParts. Handlers keep rows that share a MIDI channel on the same
 * instrument, volume and pan, and keep solo and mute exclusive within a row. Changing the output
 * reloads the preset list and refills every instrument picker. When the page disappears, the
 * control values are written back to each part through the data writer, and the score screen
 * receives the chosen output index and preset list.
 */
using WelteRix.sf2;
using WelteRix.viewers;
using WelteRix.utilities;
using WelteRix.musicxmlUtilities;
using System.Collections.Generic;
using Xamarin.Forms;

namespace WelteRix
{
	class TracksModal : ContentPage
	{
		/// <summary>
		/// Output index given by the caller; it only seeds pickerOutput's first selection, and the
		/// picker's own value is what counts from then on.
		/// </summary>
		private int outputMode;
		private Picker pickerOutput;
		private string bgModal = "background2.png";
		/// <summary>
		/// Presets shown in every instrument picker, so picker item k is presetsList[k]. When this
		/// list is replaced, updatePickers must run before a picker index is used, because
		/// OnDisappearing indexes this list with each picker's SelectedIndex.
		/// </summary>
		List<Preset> presetsList;
		private SF2 soundfontParser;
		private LocalizationDemo.TranslateExtension translateExt = new LocalizationDemo.TranslateExtension();
		private ScoreViewer scoreViewerField;
		/// <summary>
		/// Parts in score order; position i here matches position i in every control list below.
		/// </summary>
		private List<scorepart> scoreParts;
		/// <summary>
		/// The control lists are created only when the score viewer and its part list are present,
		/// and they all grow together, one entry per part.
		/// </summary>
		private List<Picker> pickerInstrumentsList;
		private List<Slider> sliderVolumeList;
		private List<Slider> sliderPanList;
        private List<CustomCheckbox> customCheckboxSoloList;
		private List<CustomCheckbox> customCheckboxMuteList;
		private List<CustomCheckbox> customCheckboxShowList;
        private ScoreScreen scoreScreen;
        /// <summary>
        /// Supplies the hex text colour that the output and instrument pickers use.
        /// </summary>
        private xamarinFormsDrawingSkia.FileManagerPlatform fileManagerPlatform = new xamarinFormsDrawingSkia.FileManagerPlatform();
        /// <summary>
        /// Its isPao flag decides which background image and title text the page shows.
        /// </summary>
        private xamarinFormsCustomComponents.PAOInterfaceBuilder paoIB = new xamarinFormsCustomComponents.PAOInterfaceBuilder();

        public TracksModal (INavigation navigation, int outputMode, ScoreViewer scoreViewerField, List<Preset> presetsAsosiated, SF2 soundfontParser, ScoreScreen contentPage)
		{

			presetsList = presetsAsosiated;
			this.outputMode = outputMode;
			this.soundfontParser = soundfontParser;
			this.scoreViewerField = scoreViewerField;
			Color headerFontColor = Color.White;
			scoreParts = scoreViewerField.getScore ().partlist.getScoreParts ();
            StackLayout tracksLayout = new StackLayout();
            // The integer overload works on a 0–255 scale, so alpha 160 gives a translucent black
            // behind the rows.
            tracksLayout.BackgroundColor = Color.FromRgba(0, 0, 0, 160);
            tracksLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            tracksLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            tracksLayout.Orientation = StackOrientation.Vertical;
            scoreScreen = contentPage;
            Label outputLabel = new Label
			{
				Text = translateExt.translate("Output"),
				FontAttributes = FontAttributes.Bold,
                TextColor = headerFontColor,
                VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				WidthRequest = 90
            };
			pickerOutput = new Picker{
					VerticalOptions=LayoutOptions.CenterAndExpand,
					WidthRequest=210
				};
			// The item order defines the output index: the position chosen here is compared with
			// Constants.PLAY_MODE_FLUID_SYNTH and passed to the score screen on close.
			pickerOutput.Items.Add (translateExt.translate("System Synth"));
			pickerOutput.Items.Add ("Soundfonts");
			pickerOutput.Items.Add ("MidiUSB");
			// The selection is set before SelectedIndexChanged is subscribed below, so this first
			// value does not trigger a preset reload.
			pickerOutput.SelectedIndex = outputMode;
			pickerOutput.TextColor = Color.FromHex(fileManagerPlatform.getColorText());
            Button checkSoundfonts = new Button {
				Text = translateExt.translate("Check Soundfonts"),
				BackgroundColor = Color.FromRgba(160,160,160,80),
				TextColor = Color.White,
				WidthRequest = 200,
				HeightRequest = 50
			};
			// Pushes another modal on top of this page through the page's own Navigation property;
			// the Done button uses the navigation passed in instead.
			checkSoundfonts.Clicked += async (s,e) => {
				var downloadSoundfontsModal = new WelteRix.xamarinFormsModals.DownloadSoundfontsModal();
				await Navigation.PushModalAsync(downloadSoundfontsModal);
			};
			Button doneBtn = new Button {
				Text = translateExt.translate("Done"),
				BackgroundColor = Color.FromRgba(160,160,160,80),
				TextColor = Color.White,
				WidthRequest = 120,
				HeightRequest = 50
			};
			// Popping this modal raises OnDisappearing, which is where the edited values are
			// saved.
			doneBtn.Clicked += async (s,e) => {
				await navigation.PopModalAsync ();
			};

			Label labelAppReader = new Label
			{
				FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
				FontSize = 16,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions=LayoutOptions.Center,
				TextColor = Color.White,
				Text="Forte Reader"
			};
			StackLayout layTop = new StackLayout () {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				BackgroundColor=Color.FromHex(""),
				Spacing=5,
				HeightRequest=25
			};
			layTop.Children.Add (labelAppReader);

			StackLayout outputLayout = new StackLayout () {
				BackgroundColor = Color.Transparent,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				HeightRequest = 50
			};
			outputLayout.Children.Add (outputLabel);
			outputLayout.Children.Add (pickerOutput);
			outputLayout.Children.Add (checkSoundfonts);
			outputLayout.Children.Add (doneBtn);
			tracksLayout.Children.Add (outputLayout);
			pickerOutput.BackgroundColor = Color.Transparent;
			// Subscribed only after the initial SelectedIndex is set.
			pickerOutput.SelectedIndexChanged+=myPickerSelectedIndexChanged;

			//-----------------FIXED HEADER----------------

			Label headerTrack = new Label {
				Text = translateExt.translate("Track"),
				WidthRequest = 50,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				TextColor = headerFontColor,
				VerticalTextAlignment = TextAlignment.Center
			};

			Label headerName = new Label {
				Text = translateExt.translate("Name"),
				WidthRequest = 120,
				HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
				TextColor = headerFontColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			Label headerInstrument = new Label {
				Text = translateExt.translate("Instrument"),
				WidthRequest = 230,
				HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
				TextColor = headerFontColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			Label headerVolume = new Label {
				Text = translateExt.translate("Volume"),
				WidthRequest = 110,
				HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
				TextColor = headerFontColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			Label headerPan = new Label {
				Text = translateExt.translate("Pan"),
				WidthRequest = 110,
				HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
				TextColor = headerFontColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			Label headerChannel = new Label {
				Text = translateExt.translate("Channel"),
				WidthRequest = 80,
				HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
				TextColor = headerFontColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			Label headerSolo = new Label {
				Text = translateExt.translate("Solo"),
				WidthRequest = 80,
				HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
				TextColor = headerFontColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			Label headerMute = new Label {
				Text = translateExt.translate("Mute"),
				WidthRequest = 80,
				HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
				TextColor = headerFontColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			Label headerShow = new Label {
				Text = translateExt.translate("Show"),
				WidthRequest = 80,
				HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
				TextColor = headerFontColor,
				VerticalTextAlignment = TextAlignment.Center
			};
			StackLayout headerTracksLayout = new StackLayout {
				BackgroundColor = Color.FromRgba(210,210,210,80),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                HeightRequest=40
			};
			// Header order and widths (50, 120, 230, 110, 110, and 80 for the last four) match the
			// children added to each track row, so every header sits above its column.
			headerTracksLayout.Children.Add (headerTrack);
			headerTracksLayout.Children.Add (headerName);
			headerTracksLayout.Children.Add (headerInstrument);
			headerTracksLayout.Children.Add (headerVolume);
			headerTracksLayout.Children.Add (headerPan);
			headerTracksLayout.Children.Add (headerChannel);
			headerTracksLayout.Children.Add (headerSolo);
			headerTracksLayout.Children.Add (headerMute);
			headerTracksLayout.Children.Add (headerShow);

			tracksLayout.Children.Add (headerTracksLayout);

			//-----------------SCROLLABLE----------------
			if (scoreViewerField != null && (scoreViewerField.getScore ().partlist != null)) {
				// Row counter starting at 1, used for striping: row 1 gets alpha 80*(1-1%2)=0
				// (transparent), row 2 gets alpha 80, row 3 is transparent again.
				int count = 1;
                pickerInstrumentsList = new List<Picker>();
                sliderVolumeList = new List<Slider>();
				sliderPanList = new List<Slider>();
                customCheckboxSoloList = new List<CustomCheckbox>();
				customCheckboxMuteList = new List<CustomCheckbox>();
                customCheckboxShowList = new List<CustomCheckbox>();

                foreach (scorepart scorePart in scoreParts) {
					// playMode is a single value, so at most one of solo and mute starts checked.
					bool solo = scorePart.playMode == (int)playModes.solo;
                    bool mute = scorePart.playMode == (int)playModes.mute;
                    Label trackNumber = new Label {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
						Text = scorePart.id,
						WidthRequest = 50,
						HorizontalTextAlignment = TextAlignment.Center,
						TextColor = headerFontColor
					};
					
					Label nameLabel = new Label {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
						Text = scoreViewerField.getMusicXMLDataReader().getPartName (scorePart.id),
						WidthRequest = 120,
						HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = headerFontColor
					};
					// Items stay empty until updatePickers runs after the loop; that call fills
					// them and sets the real selection.
					Picker pickerInstrument = new Picker {
						SelectedIndex = 0,
						WidthRequest = 230,
						TextColor= Color.FromHex(fileManagerPlatform.getColorText())
					};
					// Minimum stays at the slider default of 0, so volume runs from 0 to
					// MAX_VOLUME while pan is symmetric around 0.
					CustomSlider sliderVolume = new CustomSlider {
						Maximum = MusicXMLConstants.MAX_VOLUME,
						WidthRequest = 110
					};
					CustomSlider sliderPan = new CustomSlider {
						Minimum = -MusicXMLConstants.MAX_PAN,
						Maximum = MusicXMLConstants.MAX_PAN,
						WidthRequest = 110
					};
					// This is the same channel value the change handlers compare when they link
					// rows.
					Label channel = new Label {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Text = "" + scoreViewerField.getMusicXMLDataReader ().getMidiChannel (scorePart),
						WidthRequest = 80,
						HorizontalTextAlignment = TextAlignment.Center,
						TextColor=headerFontColor
					};
					CustomCheckbox customCheckboxSolo = new CustomCheckbox {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = 80,
						Checked = solo,
						BackgroundColor=Color.Transparent
					};
					CustomCheckbox customCheckboxMute = new CustomCheckbox {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = 80,
						Checked = mute,
						BackgroundColor=Color.Transparent
					};
					CustomCheckbox customCheckboxShow = new CustomCheckbox {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        WidthRequest = 80,
						Checked = scorePart.show,
						BackgroundColor=Color.Transparent
					};
					// The show checkbox has no handler; its state is read only when the page
					// closes.
					pickerInstrument.SelectedIndexChanged += pickerChangedInstruments;
					sliderVolume.ValueChanged += sliderChangedVolume;
					sliderPan.ValueChanged += sliderChangedPan;
					customCheckboxSolo.CheckedChanged += checkedChangedSolo;
					customCheckboxMute.CheckedChanged += checkedChangedMute;
					// Appending in scoreParts order keeps index i pointing at the same part in all
					// six lists.
					pickerInstrumentsList.Add(pickerInstrument);
					sliderVolumeList.Add(sliderVolume);
					sliderPanList.Add(sliderPan);
					customCheckboxSoloList.Add(customCheckboxSolo);
					customCheckboxMuteList.Add(customCheckboxMute);
					customCheckboxShowList.Add(customCheckboxShow);
					// The handlers are already attached, so these assignments run the channel
					// sync. An earlier row on the same channel is set to this row's value, so the
					// last part on a channel sets the shared value.
					sliderVolume.Value = scoreViewerField.getMusicXMLDataReader().getVolume(scorePart);
					sliderPan.Value = scoreViewerField.getMusicXMLDataReader().getPan(scorePart);

					//-------------BACKGROUND TRACK------------
					StackLayout trackLayout = new StackLayout {
						BackgroundColor = Color.FromRgba(210,210,210,(80)*(1-(count % 2))),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Orientation = StackOrientation.Horizontal
					};
					trackLayout.Children.Add (trackNumber);
					trackLayout.Children.Add (nameLabel);
					trackLayout.Children.Add (pickerInstrument);
					trackLayout.Children.Add (sliderVolume);
					trackLayout.Children.Add (sliderPan);
					trackLayout.Children.Add (channel);
					trackLayout.Children.Add (customCheckboxSolo);
					trackLayout.Children.Add (customCheckboxMute);
					trackLayout.Children.Add (customCheckboxShow);

					tracksLayout.Children.Add (trackLayout);
					pickerInstrument.BackgroundColor = Color.Transparent;
					count++;
				} 
				// Runs once all rows exist. Its selection changes fire pickerChangedInstruments,
				// which links rows on the same channel.
				updatePickers ();
			}
			// Scrolls both ways because the nine fixed-width columns need over 900 units of width,
			// and the number of rows depends on the part count.
			ScrollView scrollableTracks = new ScrollView {
				BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = tracksLayout,
                Orientation = ScrollOrientation.Both
			};
			StackLayout centralLay = new StackLayout
			{
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation=StackOrientation.Vertical,
				HeightRequest=50
			};

			centralLay.Children.Add (layTop);
			centralLay.Children.Add (scrollableTracks);
			// When the flag is set, both the background image and the title text are replaced
			// before the image is created.
			if (paoIB.isPao)
			{
				bgModal = paoIB.getBGPao();
				labelAppReader.Text = "PlayAlong Orchestra";
			}
			// Image and layout share the grid's single cell; the image is added first, so the
			// controls draw over it.
			Image backImage = new Image()
			{
				Source = bgModal,
				Aspect = Aspect.Fill
			};
			Grid backGroundGrid = new Grid();
			backGroundGrid.VerticalOptions = LayoutOptions.FillAndExpand;
			backGroundGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
			backGroundGrid.Children.Add(backImage);
			backGroundGrid.Children.Add(centralLay);
			BackgroundImage = bgModal;
            Content = backGroundGrid;
		}

		/// <summary>
		/// For each row: empty the picker, add the names in presetsList order, then select the
		/// index that getIndexProgram finds for the part's stored program. Each selection change
		/// fires pickerChangedInstruments. Because the part data is written only on close, unsaved
		/// picks are replaced by the stored program here.
		/// </summary>
		private void updatePickers(){
			for (int i = 0; i < pickerInstrumentsList.Count; i++) {
				Picker pickerInstrument = pickerInstrumentsList [i];
				// Items are removed one at a time from the front until none remain, so no old
				// names are left when the new list is added.
				while (pickerInstrument.Items.Count > 0) {
					pickerInstrument.Items.RemoveAt (0);
				}
				scorepart scorePart = scoreParts [i];
				foreach (Preset preset in presetsList) {
					pickerInstrument.Items.Add (preset.Preset_Name);
				}

				int pickerIndex = scoreViewerField.getMusicXMLDataReader ().getIndexProgram(presetsList, scorePart, soundfontParser);
				// A negative result means no match. The last preset is selected instead, for
				// example 127 when there are 128 presets, or -1 (no selection) when the list is
				// empty.
				if (pickerIndex >= 0) {
					pickerInstrument.SelectedIndex = pickerIndex;
				} else {
					pickerInstrument.SelectedIndex = presetsList.Count - 1;
				}
			}
		}
		/// <summary>
		/// Finds the sender's row, then copies its selection to every other row whose part has the
		/// same MIDI channel. Each assignment re-enters this handler for that row, but the matching
		/// rows then already agree, so the inequality check ends the chain. For example, parts 0
		/// and 2 on channel 1: choosing item 5 in row 0 sets row 2 to 5, and row 2's call finds row
		/// 0 already at 5.
		/// </summary>
		private void pickerChangedInstruments (object sender, System.EventArgs e){
			Picker pickerChanged = (Picker) sender;
			for (int i = 0; i < pickerInstrumentsList.Count; i++) {
				Picker pickerInstrument = pickerInstrumentsList [i];
				if (pickerChanged.Equals (pickerInstrument)) {
					scorepart scorePart = scoreParts [i];
					for (int j = 0; j < pickerInstrumentsList.Count; j++) {
						if (j != i) {
							if (scoreViewerField.getMusicXMLDataReader ().getMidiChannel (scoreParts [j]) == scoreViewerField.getMusicXMLDataReader ().getMidiChannel (scorePart)) {
								Picker pickerInstrumentChange = pickerInstrumentsList [j];
								if (pickerInstrumentChange.SelectedIndex != pickerChanged.SelectedIndex) {
									pickerInstrumentChange.SelectedIndex=pickerChanged.SelectedIndex;
								}

							}
						}
					}

					// The sender appears only once in the list, so the search stops after its row.
					break;
				}

			}		
		}

		/// <summary>
		/// Works like pickerChangedInstruments but on slider values: a volume change spreads to
		/// every row on the same MIDI channel, and the equality check stops the re-entrant calls.
		/// </summary>
		private void sliderChangedVolume (object sender, System.EventArgs e){
			Slider sliderChanged = (Slider) sender;
			for (int i = 0; i < sliderVolumeList.Count; i++) {
				Slider sliderVolume = sliderVolumeList [i];
				if (sliderChanged.Equals (sliderVolume)) {
					scorepart scorePart = scoreParts [i];
					for (int j = 0; j < sliderVolumeList.Count; j++) {
						if (j != i) {
							if (scoreViewerField.getMusicXMLDataReader ().getMidiChannel (scoreParts [j]) == scoreViewerField.getMusicXMLDataReader ().getMidiChannel (scorePart)) {
								Slider sliderVolumeChange = sliderVolumeList [j];
								if (sliderVolumeChange.Value != sliderChanged.Value) {
									sliderVolumeChange.Value = sliderChanged.Value;
								}

							}
						}
					}					
					break;
				}

			}	
		}
		/// <summary>
		/// Pan follows the same channel-linking pattern as volume.
		/// </summary>
		private void sliderChangedPan (object sender, System.EventArgs e){
			Slider sliderChanged = (Slider) sender;
			for (int i = 0; i < sliderPanList.Count; i++) {
				Slider sliderPan = sliderPanList [i];
				if (sliderChanged.Equals (sliderPan)) {
					scorepart scorePart = scoreParts [i];
					for (int j = 0; j < sliderPanList.Count; j++) {
						if (j != i) {
							if (scoreViewerField.getMusicXMLDataReader ().getMidiChannel (scoreParts [j]) == scoreViewerField.getMusicXMLDataReader ().getMidiChannel (scorePart)) {
								Slider sliderPanChange = sliderPanList [j];
								if (sliderPanChange.Value != sliderChanged.Value) {
									sliderPanChange.Value = sliderChanged.Value;
								}

							}
						}
					}

					break;
				}

			}	
		}	

		/// <summary>
		/// Checking solo clears the same row's mute. Unchecking does nothing. The mute handler that
		/// fires with Checked false returns at once, so the two handlers do not loop.
		/// </summary>
		private void checkedChangedSolo (object sender, System.EventArgs e){
			CustomCheckbox checkboxChanged = (CustomCheckbox) sender;
			if (checkboxChanged.Checked == true) {
				for (int i = 0; i < customCheckboxSoloList.Count; i++) {
                    CustomCheckbox checkboxSolo = customCheckboxSoloList [i];
					if (checkboxChanged.Equals (checkboxSolo)) {
						CustomCheckbox checkboxMute = customCheckboxMuteList [i];
						checkboxMute.Checked = false;
						break;
					}

				}	
			}
		}

		/// <summary>
		/// Mirror of checkedChangedSolo: checking mute clears the same row's solo.
		/// </summary>
		private void checkedChangedMute (object sender, System.EventArgs e){
			CustomCheckbox checkboxChanged = (CustomCheckbox) sender;
			if (checkboxChanged.Checked == true) {
				for (int i = 0; i < customCheckboxMuteList.Count; i++) {
					CustomCheckbox checkboxMute = customCheckboxMuteList [i];
					if (checkboxMute.Equals (checkboxChanged)) {
						CustomCheckbox checkboxSolo = customCheckboxSoloList [i];
						checkboxSolo.Checked = false;
						break;
					}

				}	
			}
		}
			
		/// <summary>
		/// The event handler cannot await, so it starts indexSelectedChange, which finishes after
		/// its own await.
		/// </summary>
		private void myPickerSelectedIndexChanged(object sender, System.EventArgs e)
		{
			indexSelectedChange ();
		}
		/// <summary>
		/// The soundfont output loads every preset from all soundfonts through the MIDI player; any
		/// other output uses the ordered General MIDI list from the parser. Either way, presetsList
		/// is replaced and then every picker is refilled.
		/// </summary>
		private async void indexSelectedChange(){
			int outputIndex = pickerOutput.SelectedIndex;
			if (outputIndex == Constants.PLAY_MODE_FLUID_SYNTH) {
                presetsList = await scoreViewerField.getMidiPlayer().getPresetListAllSoundfonts();
			} else {
				presetsList = soundfontParser.getGeneralMidiInstrumentsOrdered ();
			}
			updatePickers ();
		}
			
		protected override void OnAppearing()
		{
		}

		/// <summary>
		/// Writes each row back to its part. Volume and pan are truncated to int, so a slider value
		/// of 87.6 is stored as 87.
		/// </summary>
		protected override void OnDisappearing()
		{
			for (int i = 0; i < pickerInstrumentsList.Count; i++) {
				Picker pickerInstrument = pickerInstrumentsList [i];
				Slider sliderVolume = sliderVolumeList [i];
				Slider sliderPan = sliderPanList [i];
                CustomCheckbox customCheckboxSolo = customCheckboxSoloList [i];
				CustomCheckbox customCheckboxMute = customCheckboxMuteList [i];
				CustomCheckbox customCheckboxShow = customCheckboxShowList [i];
				scorepart scorePart = scoreParts [i];
				// Without a selected preset, volume, pan, program and bank are left unwritten, and
				// playMode keeps its old value unless solo or mute is checked below.
				if (pickerInstrument.SelectedIndex >= 0) {
					Preset preset = presetsList[pickerInstrument.SelectedIndex];
					scoreViewerField.getMusicXMLDataWriter ().setVolume (scorePart, (int)sliderVolume.Value);
					scoreViewerField.getMusicXMLDataWriter ().setPan (scorePart, (int)sliderPan.Value);
					// Program and bank are written as the preset's values plus one, so preset
					// program 0 is stored as 1.
					scoreViewerField.getMusicXMLDataWriter ().setMidiProgram (scorePart, preset.program+1);
					scoreViewerField.getMusicXMLDataWriter ().setMidiBank (scorePart, preset.bank+1);
					scorePart.playMode=(int)playModes.normal;
				} 

				if(customCheckboxSolo.Checked==true){
					scorePart.playMode=(int)playModes.solo;
				}
				// Mute is applied after solo, so it would win if both were checked; the checkbox
				// handlers normally keep them exclusive.
				if(customCheckboxMute.Checked==true){
					scorePart.playMode=(int)playModes.mute;
				}
				scorePart.show=customCheckboxShow.Checked == true;

			}
            // Runs after all parts are updated, handing over the output index and the preset list
            // the pickers were indexed against.
            scoreScreen.onTracksModalClosed(pickerOutput.SelectedIndex, presetsList);
		}


	}
}
