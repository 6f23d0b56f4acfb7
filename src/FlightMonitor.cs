/*
 * Polls a flight simulator through the FSUIPC client and turns raw offset values into the fields
 * of a Craft, setting an alarm flag whenever a watched state changes in a frame. Process drives
 * each frame: it may write a zero to one offset, queues every read in Read, sends the queue with
 * FSUIPC_Process, and then Get decodes the fetched values through the shared S16, S32, S64 and
 * FLT64 scratch buffers. Get depends on the tokens filled by that exchange, so it must follow a
 * successful Process step. Delayed conditions each keep a DParam whose state carries across
 * frames. ShowMsg separately writes a text message and its display time to the simulator.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace galvovia
{
	public class FlightMonitor
	{
		/// <summary>
		/// Number of payload stations handled; it sizes the offset and token tables and caps the
		/// station count that Get reads from tPayStat.
		/// </summary>
		private const int nPay = 61;

		/// <summary>
		/// Scale factors applied to raw integers in Get; kHead also scales bank and pitch, kMagVar
		/// also scales wind direction, and kVS also scales touchdown vertical speed.
		/// </summary>
		private const double kLat = 2.0951091487837895e-15;
		private const double kLng = 1.951563910473908e-17;
		private const double kAlt = 7.638800889253616e-10;
		private const double kElev = 0.01281578125;
		private const double kHead = 8.381903171539307e-08;
		private const double kMagVar = 0.0054931640625;
		private const double kGS = 2.9660713080453562e-05;
		private const double kVS = 0.768946875;
		/// <summary>
		/// Radar altitude below which leaving the ground still re-checks the pitch limit.
		/// </summary>
		private const int minPitchAlt = 30;

		private Fsuipc fs;

		public bool IsOpen;
		/// <summary>
		/// Get resets this to false on entry and sets it when a watched state changes or a delayed
		/// alarm fires during that frame.
		/// </summary>
		public bool alarm;

		/// <summary>
		/// Text for the last FSUIPC result code, set by Open and by Process.
		/// </summary>
		public string msg = String.Empty;

		private int fsVer;
		private Int32 Res;
		private byte U8;
		/// <summary>
		/// Request tokens: Read passes each one to FSUIPC_Read, and Get later hands the same token
		/// to FSUIPC_Get to take out the value from that exchange.
		/// </summary>
		private Int32 tVer, tVerUI;
		private Int32 tLat, tLng, tAlt;
		private Int32 tElev;
		private Int32 tIAS, tGS;
		private Int32 tHead;
		private Int32 tPitch, tBank;
		private Int32 tMagVar;
		private Int32 tVS, tTouchVS;
		private Int32 tGTouch, tG;
		private Int32 tFW, tZFW, tFuel;
		private Int32 tPayload, tEmpty;
		private Int32 tOverspeed, tStall, tCrash, tOnGround;
		private Int32 tRate, tPause;
		private Int32 tFlapsLever, tFlaps;
		private Int32 tSpoilerLever, tSpoiler;
		private Int32 tGearLever, tGearN, tGearR, tGearL;
		private Int32 tPitot, tSlip;
		private Int32 tPrecRate, tPrecType;
		private Int32 tWind, tWindDir;
		private Int32 tVis;

		private Int32 tPayStat;
		/// <summary>
		/// Offsets of the payload stations, filled in the constructor, and the tokens used to read
		/// them.
		/// </summary>
		private int[] shPay = new int[nPay];
		private int[] tPay = new int[nPay];

		private Int32 tEngNumber, tEngType;
		private Int32 tEngStart1, tEngStart2;
		private Int32 tMix1, tProp1, tN1Eng1;
		private Int32 tPropLever1, tPropLever2;
		private Int32 tEngLever1;

		private Int32 apMaster, apHeadHold, apAltHold, apAppHold;

		private Int16 S16 = -1;
		private Int32 S32 = -1;
		private Int64 S64 = -1;
		private byte[] FLT64 = new byte[8];

		/// <summary>
		/// One DParam for each delayed condition: Get calls Start while the condition holds, acts
		/// once alarm is set, and calls clear when the condition ends.
		/// </summary>
		private DParam alarmFlaps = new DParam(Common.delSpeed);
		private DParam alarmGear = new DParam(Common.delSpeed);
		private DParam alarmGearUp = new DParam(Common.delGear);
		private DParam alarmGearDown = new DParam(Common.delGear);
		private DParam alarmSpeed = new DParam(Common.delSpeed);
		private DParam alarmBank = new DParam(Common.delBank);
		private DParam alarmTimerate = new DParam(Common.delTimerate);
		private DParam alarmDescend = new DParam(Common.delDescend);
		private DParam alarmSlip = new DParam(Common.delSlip);
		private DParam alarmSpoiler = new DParam(Common.delSpoiler);


		/// <summary>
		/// A failed connection does not throw; IsOpen stays false and msg holds the error text, so
		/// a caller can retry through Reset.
		/// </summary>
		public FlightMonitor()
		{
			fs = new Fsuipc();
			fs.FSUIPC_Initialization();
			Open();

			// payload 0x1400..+nPay*48
			for (int i = 0; i < nPay; i++)
			{
				// Stations lie 48 bytes apart, so i = 2 gives 0x1400 + 96 = 0x1460; station 0
				// shares 0x1400 with tPayload.
				shPay[i] = 0x1400 + 48 * i;
			}
		}
		public bool Open()
		{
			// Res receives the result code, and Error turns it into msg; for example, 0 becomes
			// "Ok".
			IsOpen = fs.FSUIPC_Open(fsVer, ref Res);
			msg = Error(Res);
			return IsOpen;
		}
		public bool Reset()
		{
			// Closing and re-initializing before Open keeps a stale link from being reused.
			fs.FSUIPC_Close();

			fs.FSUIPC_Initialization();
			return Open();
		}
		/// <summary>
		/// A fail value of 1 writes zero to 0x890 and 2 writes zero to 0x928; any other value
		/// writes nothing. The write is only queued and goes out with the next FSUIPC_Process call.
		/// </summary>
		public void Write(int fail)
		{
			Int32 Res = 0;
			Int32 val = 0;
			if (fail == 1)
			{
				fs.FSUIPC_Write(0x890, 0, ref val, ref Res);
			}
			else if (fail == 2)
			{
				fs.FSUIPC_Write(0x928, 0, ref val, ref Res);
			}

		}
		public bool Read(bool payOk)
		{
			// These calls only queue requests; the values arrive with the next FSUIPC_Process.
			// Read returns true whatever Res holds, so Process judges the link by the
			// FSUIPC_Process result.
			fs.FSUIPC_Read(0x3308, 2, ref tVer, ref Res);
			fs.FSUIPC_Read(0x3306, 2, ref tVerUI, ref Res);
			fs.FSUIPC_Read(0x0020, 4, ref tElev, ref Res);
			fs.FSUIPC_Read(0x02A0, 2, ref tMagVar, ref Res);
			fs.FSUIPC_Read(0x02B4, 4, ref tGS, ref Res);
			fs.FSUIPC_Read(0x02BC, 4, ref tIAS, ref Res);
			fs.FSUIPC_Read(0x02C8, 4, ref tVS, ref Res);
			fs.FSUIPC_Read(0x030C, 4, ref tTouchVS, ref Res);
			fs.FSUIPC_Read(0x11BA, 4, ref tG, ref Res);
			fs.FSUIPC_Read(0x11B8, 4, ref tGTouch, ref Res);

			fs.FSUIPC_Read(0x0560, 8, ref tLat, ref Res);
			fs.FSUIPC_Read(0x0568, 8, ref tLng, ref Res);
			fs.FSUIPC_Read(0x0570, 8, ref tAlt, ref Res);
			fs.FSUIPC_Read(0x0580, 4, ref tHead, ref Res);
			fs.FSUIPC_Read(0x0578, 4, ref tPitch, ref Res);
			fs.FSUIPC_Read(0x057C, 4, ref tBank, ref Res);

			fs.FSUIPC_Read(0x30C0, 8, ref tFW, ref Res);
			fs.FSUIPC_Read(0x3BFC, 4, ref tZFW, ref Res);
			fs.FSUIPC_Read(0x126C, 4, ref tFuel, ref Res);
			fs.FSUIPC_Read(0x1330, 4, ref tEmpty, ref Res);

			fs.FSUIPC_Read(0x0366, 2, ref tOnGround, ref Res);
			fs.FSUIPC_Read(0x036C, 1, ref tStall, ref Res);
			fs.FSUIPC_Read(0x036D, 1, ref tOverspeed, ref Res);
			fs.FSUIPC_Read(0x0840, 2, ref tCrash, ref Res);

			fs.FSUIPC_Read(0x0BDC, 4, ref tFlapsLever, ref Res);
			fs.FSUIPC_Read(0x0BE0, 4, ref tFlaps, ref Res);
			fs.FSUIPC_Read(0x0BD0, 4, ref tSpoilerLever, ref Res);
			fs.FSUIPC_Read(0x0BD8, 4, ref tSpoiler, ref Res);
			fs.FSUIPC_Read(0x0BE8, 4, ref tGearLever, ref Res);
			fs.FSUIPC_Read(0x0BEC, 4, ref tGearN, ref Res);
			fs.FSUIPC_Read(0x0BF0, 4, ref tGearR, ref Res);
			fs.FSUIPC_Read(0x0BF4, 4, ref tGearL, ref Res);

			fs.FSUIPC_Read(0x0C1A, 2, ref tRate, ref Res);
			fs.FSUIPC_Read(0x264, 2, ref tPause, ref Res);

			fs.FSUIPC_Read(0xC28C, 1, ref tPrecRate, ref Res);
			fs.FSUIPC_Read(0xC28D, 1, ref tPrecType, ref Res);
			fs.FSUIPC_Read(0xC030, 2, ref tVis, ref Res);
			fs.FSUIPC_Read(0x0E90, 2, ref tWind, ref Res);
			fs.FSUIPC_Read(0x0E92, 2, ref tWindDir, ref Res);

			fs.FSUIPC_Read(0x0609, 1, ref tEngType, ref Res);
			fs.FSUIPC_Read(0x0AEC, 2, ref tEngNumber, ref Res);
			fs.FSUIPC_Read(0x0894, 2, ref tEngStart1, ref Res);
			fs.FSUIPC_Read(0x092c, 2, ref tEngStart2, ref Res);
			fs.FSUIPC_Read(0x088e, 2, ref tPropLever1, ref Res);
			fs.FSUIPC_Read(0x0926, 2, ref tPropLever2, ref Res);

			fs.FSUIPC_Read(0x3AE8, 8, ref tEngLever1, ref Res);
			fs.FSUIPC_Read(0x3AF0, 8, ref tMix1, ref Res);	// engine 1 mixture lever position
			fs.FSUIPC_Read(0x2408, 8, ref tProp1, ref Res);
			fs.FSUIPC_Read(0x2000, 8, ref tN1Eng1, ref Res);

			fs.FSUIPC_Read(0x036E, 1, ref tSlip, ref Res);
			fs.FSUIPC_Read(0x029C, 2, ref tPitot, ref Res);

			fs.FSUIPC_Read(0x7BC, 4, ref apMaster, ref Res);
			fs.FSUIPC_Read(0x07C8, 4, ref apHeadHold, ref Res);
			fs.FSUIPC_Read(0x07D0, 4, ref apAltHold, ref Res);
			fs.FSUIPC_Read(0x800, 4, ref apAppHold, ref Res);

			// Process passes the same payOk to Read and Get, so payload tokens are decoded only in
			// frames that queued them.
			if (payOk)
			{
				fs.FSUIPC_Read(0x13FC, 4, ref tPayStat, ref Res);

				for (int i=0; i<nPay; i++)
				{
					fs.FSUIPC_Read(shPay[i], 8, ref tPay[i], ref Res);
				}
				fs.FSUIPC_Read(0x1400, 8, ref tPayload, ref Res);
			}
			return true;
		}
		public bool Get(ref Craft craft, bool payOk)
		{
			alarm = false;
			int a,b;
			double d;
			int tch = 0;
			double g = 0;

			fs.FSUIPC_Get(ref tVerUI, ref S16);
			// A UI version value of 0x5000 takes precedence over the FS version and selects version
			// 10. Values of 9 and above collapse to 9, and anything unknown becomes 0.
			if (S16 == 0x5000)
			{
				craft.SimVersion = 10;
			}
			else
			{
				fs.FSUIPC_Get(ref tVer, ref S16);
				if (S16 == 7 || S16 == 8) { craft.SimVersion = S16; }
				else if (S16 >= 9) { craft.SimVersion = 9; }
				else { craft.SimVersion = 0; }
			}

			fs.FSUIPC_Get(ref tLat, ref S64);
			craft.lat = S64 * kLat;
			fs.FSUIPC_Get(ref tLng, ref S64);
			craft.lng = S64 * kLng;

			fs.FSUIPC_Get(ref tPause, ref S16);
			craft.pause = (S16 != 0);
			// A position where both coordinates are zero is treated as paused as well.
			if (craft.lat == 0 && craft.lng == 0)
			{
				craft.pause = true;
			}

			// timerate when PAUSED
			bool paused = craft.pause;
			// While paused, Get returns early and updates nothing else until alarmTimerate reports
			// alarm. The pause is then recorded as timerate, the DParam is cleared, and the frame
			// goes on as if unpaused.
			if (craft.pause)
			{
				alarmTimerate.Start();
				if (alarmTimerate.alarm)
				{
					if (!craft.timerate) alarm = true;
					craft.timerate = true;
					alarmTimerate.clear();
					craft.pause = false;
				}
				else
				{
					return true;
				}
			}

			// altitude
			fs.FSUIPC_Get(ref tAlt, ref S64);
			craft.Altitude = (int)(S64 * kAlt);
			fs.FSUIPC_Get(ref tElev, ref S32);
			craft.elev = (int)(S32 * kElev);
			craft.RadarAltitude = craft.Altitude - craft.elev;
			// Above 500 ft radar altitude the touchdown maxima reset, so they hold only values
			// from the latest landing.
			if (craft.RadarAltitude > 500)
			{
				craft.maxtouch = 0;
				craft.MaxGForce = 0;
			}

			// speed
			fs.FSUIPC_Get(ref tIAS, ref S32);
			// Integer division drops the remainder: a raw 12850 gives 100.
			craft.IndicatedAirspeed = S32 / 128;
			fs.FSUIPC_Get(ref tGS, ref S32);
			craft.GroundSpeed = (int)(S32 * kGS);

			// heading
			fs.FSUIPC_Get(ref tHead, ref S32);
			double dHead = S32 * kHead;
			fs.FSUIPC_Get(ref tMagVar, ref S16);
			// Subtracts the variation and wraps the result. A dHead of 5 with a variation term of
			// 10 rounds to -5, and (-5 + 360) % 360 gives 355.
			a = (int)Math.Round(dHead - S16 * kMagVar);
			craft.head = (a + 360) % 360;

			// VS
			fs.FSUIPC_Get(ref tVS, ref S32);
			craft.VerticalSpeed = (int)(S32 * kVS);
			// The descent check runs only below 2000 ft radar altitude, and the alarm fires only
			// after alarmDescend has run its delDescend delay.
			if (craft.RadarAltitude < 2000 && craft.Limits.overDescend(craft.VerticalSpeed, craft.RadarAltitude))
			{
				alarmDescend.Start();
				if (alarmDescend.alarm)
				{
					if (!craft.overDescend) alarm = true;
					craft.overDescend = true;
				}
			}
			else
			{
				craft.overDescend = false;
				alarmDescend.clear();
			}

			// touch
			fs.FSUIPC_Get(ref tTouchVS, ref S32);
			// Only the magnitude is kept; it becomes craft.touch once the aircraft is on the
			// ground.
			tch = (int)Math.Abs(S32 * kVS);

			//G
			if (craft.SimVersion == 10)
			{
				fs.FSUIPC_Get(ref tG, ref S16);
				// 624 raw units equal 1 g, so 1248 gives 2.0. Version 10 reads a different source
				// than the other versions.
				g = S16 / 624.0;
			}
			else
			{
				fs.FSUIPC_Get(ref tGTouch, ref S16);
				g = S16 / 624.0;
			}

			// weight
			fs.FSUIPC_Get(ref tZFW, ref S32);
			// Integer division: a raw 25600 gives 100.
			craft.ZeroFuelWeight = S32 / 256;

			// full weight 
			fs.FSUIPC_Get(ref tFW, 8, ref FLT64);
			// The 8-byte double is truncated to an int.
			craft.GrossWeight = (int)BitConverter.ToDouble(FLT64, 0);

			if (craft.SimVersion == 7)
			{
				// Version 7 derives fuel as the difference between the two weights instead of
				// reading it directly.
				craft.fuel = craft.GrossWeight - craft.ZeroFuelWeight;
			}
			else
			{
				fs.FSUIPC_Get(ref tFuel, ref S32);
				craft.fuel = S32;
			}

			// flaps
			if (craft.SimVersion == 9 && (craft.Limits.icao == "MD82" || craft.Limits.icao == "MD83"))
			{
				fs.FSUIPC_Get(ref tFlaps, ref S32);
				a = S32;
			}
			else
			{
				fs.FSUIPC_Get(ref tFlapsLever, ref S32);
				a = S32;
				// Lever values below 500 fall back to the flap position. After that, anything
				// below 1000 counts as retracted, so a lever of 300 with a position of 800 ends as
				// 0.
				if (a < 500)
				{
					fs.FSUIPC_Get(ref tFlaps, ref S32);
					a = S32;
				}
			}
			if (a < 1000) a = 0;

			// alarm is raised only when the posFlaps label changes, not on every raw change.
			if (craft.flaps != a)
			{
				craft.flaps = a;
				string label = craft.Limits.posFlaps(a);
				if (label != craft.Flaps)
				{
					craft.Flaps = label;
					alarm = true;
				}
			}

			if (a > 0 && craft.Limits.overFlaps(a, craft.IndicatedAirspeed))
			{
				alarmFlaps.Start();
				if (alarmFlaps.alarm)
				{
					if (!craft.overFlaps) alarm = true;
					craft.overFlaps = true;
				}
			}
			else
			{
				craft.overFlaps = false;
				alarmFlaps.clear();
			}

			// bank
			fs.FSUIPC_Get(ref tBank, ref S32);
			// Bank and pitch use the heading scale; pitch is stored with its sign flipped.
			craft.bank = (int)Math.Round(S32 * kHead);

			// The bank limit is checked only with flaps out and below 400 radar altitude.
			if (craft.flaps > 0 && craft.RadarAltitude < 400 && craft.Limits.overBank(craft.bank, craft.RadarAltitude))
			{
				alarmBank.Start();
				if (alarmBank.alarm)
				{
					if (!craft.overBank) alarm = true;
					craft.overBank = true;
				}
			}
			else
			{
				craft.overBank = false;
				alarmBank.clear();
			}

			// pitch
			fs.FSUIPC_Get(ref tPitch, ref S32);
			craft.pitch = (int)Math.Round(-S32 * kHead);

			// touchdown
			fs.FSUIPC_Get(ref tOnGround, ref S16);
			// On the first ground frame, pitch is checked and, for non-helicopters, pitch below -1
			// marks a nose-first contact. touch and GForce update on every ground frame, and their
			// maxima are kept.
			if (S16 != 0)
			{
				if (!craft.ground)
				{
					alarm = true;
					craft.overPitch = craft.Limits.overPitch(craft.pitch);
					if (!craft.Limits.heli && craft.pitch < -1) craft.touchNose = true;
				}
				craft.touch = tch;
				if (tch > craft.maxtouch) craft.maxtouch = tch;
				craft.GForce = g;
				if (g > craft.MaxGForce) craft.MaxGForce = g;
				craft.ground = true;
			}
			else
			{
				if (craft.ground)
				{
					alarm = true;
					// Leaving the ground re-checks pitch only below minPitchAlt.
					if (craft.RadarAltitude < minPitchAlt) craft.overPitch = craft.Limits.overPitch(craft.pitch);
				}
				craft.ground = false;
			}

			// payload
			if (payOk)
			{
				long pay = 0;
				// Version 10 reads one total, while other versions add up the individual stations.
				if (craft.SimVersion == 10)
				{
					fs.FSUIPC_Get(ref tPayload, 8, ref FLT64);
					d = BitConverter.ToDouble(FLT64, 0);
					pay = (long)d;
				}
				else
				{
					// get count of PAYLOADS
					fs.FSUIPC_Get(ref tPayStat, ref S32);
					// The count is capped at nPay, and zero or a negative count leaves pay at 0.
					// Each double is truncated before adding, so stations of 10.7 and 20.6 give
					// 30.
					if (S32 > nPay) S32 = nPay;
					for (int i = 0; i < S32; i++)
					{
						fs.FSUIPC_Get(ref tPay[i], 8, ref FLT64);
						d = BitConverter.ToDouble(FLT64, 0);
						pay += (long)d;
					}
				}
				craft.pay = pay;
			}

			// spoilers
			fs.FSUIPC_Get(ref tSpoilerLever, ref S32);
			// Spoilers count as deployed only above 8000, after the delSpoiler delay. Retraction
			// clears the flag immediately.
			if (S32 > 8000)
			{
				// Once spoilers are deployed, Start is no longer called; the alarm marks only the
				// change to deployed.
				if (!craft.spoiler)
				{
					alarmSpoiler.Start();
					if (alarmSpoiler.alarm)
					{
						alarm = true;
						craft.spoiler = true;
					}
				}
			}
			else
			{
				alarmSpoiler.clear();
				craft.spoiler = false;
			}

			// gears
			if (craft.SimVersion == 10 && craft.Limits.icao == "T154")
			{
				fs.FSUIPC_Get(ref tGearN, ref S32);
				// For this type in version 10, gear state is taken from the nose gear position,
				// bypassing the gear alarms.
				craft.gear = S32 > 1000;
			}
			else
			{
				fs.FSUIPC_Get(ref tGearLever, ref S32);
				// A non-zero lever counts as gear down. Extension is checked once after
				// alarmGearDown fires; while the gear is down, the Extended limit is watched
				// through alarmGear. alarmGearUp is cleared each such frame.
				if (S32 != 0)
				{
					if (!craft.gear)
					{
						alarmGearDown.Start();
						if (alarmGearDown.alarm)
						{
							alarm = true;
							craft.overGear = craft.Limits.overGear(GearStat.Extension, craft.IndicatedAirspeed);
							craft.gear = true;
						}
					}
					else
					{
						if (craft.Limits.overGear(GearStat.Extended, craft.IndicatedAirspeed))
						{
							alarmGear.Start();
							if (alarmGear.alarm)
							{
								if (!craft.overGear) alarm = true;
								craft.overGear = true;
							}
						}
						else
						{
							craft.overGear = false;
							alarmGear.clear();
						}
					}
					alarmGearUp.clear();
				}
				else
				{
					// With the lever at zero, raising the gear is confirmed through alarmGearUp
					// and checked against the Retraction limit. alarmGear is cleared because the
					// extended-speed watch no longer applies.
					if (craft.gear)
					{
						alarmGearUp.Start();
						if (alarmGearUp.alarm)
						{
							alarm = true;
							// alarm: GEAR RETRACTION
							craft.overGear = craft.Limits.overGear(GearStat.Retraction, craft.IndicatedAirspeed);
							craft.gear = false;
						}
						alarmGear.clear();
					}
					else
					{
						craft.overGear = false;
					}
					alarmGearDown.clear();
				}
			}

			// too low
			craft.tooLow = !craft.Limits.LightSportAircraft && !craft.Limits.heli && !craft.ground && !craft.gear && craft.RadarAltitude < 400 && craft.flaps == 0;

			// overspeed
			fs.FSUIPC_Get(ref tOverspeed, ref U8);
			if (U8 == 1)
			{
				alarmSpeed.Start();
				if (alarmSpeed.alarm)
				{
					if (!craft.overSpeed) alarm = true;
					craft.overSpeed = true;
				}
			}
			else
			{
				craft.overSpeed = false;
				alarmSpeed.clear();
			}

			// timerate
			fs.FSUIPC_Get(ref tRate, ref S16);

			// Any rate other than 0x0100 counts as time acceleration. It shares alarmTimerate with
			// the pause logic above, so a flag that a long pause set stays through this frame.
			bool tr = (S16 != 0x0100);
			if (tr)
			{
				alarmTimerate.Start();
				if (alarmTimerate.alarm)
				{
					if (!craft.timerate) alarm = true;
					craft.timerate = true;
				}
			}
			else if (!paused)
			{
				craft.timerate = false;
				alarmTimerate.clear();
			}

			// stall
			fs.FSUIPC_Get(ref tStall, ref U8);
			// Stall has no delay, and alarm is raised only on entry into a stall.
			if (U8 == 1)
			{
				if (!craft.stall) alarm = true;
				craft.stall = true;
			}
			else
			{
				craft.stall = false;
			}

			// crash
			fs.FSUIPC_Get(ref tCrash, ref S16);
			// A crash value of 1 raises alarm on every frame, not only on the change.
			if (S16 == 1)
			{
				alarm = true;
				craft.crash = true;
			}
			else
			{
				craft.crash = false;
			}

			// weather 
			fs.FSUIPC_Get(ref tPrecRate, ref U8);
			String w = "";
			// Builds a colon-separated string. Rate 3, type 1, wind 5, direction 45 and visibility
			// raw 1000 give "3:1:05:045:10.00"; Common.culture fixes the decimal separator.
			w += U8.ToString("0:");
			fs.FSUIPC_Get(ref tPrecType, ref U8);
			w += U8.ToString("0:");
			fs.FSUIPC_Get(ref tWind, ref S16);
			w += S16.ToString("00:");
			fs.FSUIPC_Get(ref tWindDir, ref S16);
			a = (int)(S16 * kMagVar);
			// Wraps negative directions, so -90 becomes 270.
			a = (a + 360) % 360;
			w += a.ToString("000:");
			fs.FSUIPC_Get(ref tVis, ref S16);
			d = S16 / 100.0;
			w += d.ToString("00.00", Common.culture);
			craft.weather = w;

			// ENGINE
			bool tb = (craft.Limits.icao == "DH8D");
			int T1 = 0, T2 = 0;
			if (tb)
			{
				fs.FSUIPC_Get(ref tPropLever1, ref S16);
				T1 = S16;
				fs.FSUIPC_Get(ref tPropLever2, ref S16);
				T2 = S16;
				tb = (T1 > 4000 || T2 > 4000);
			}

			fs.FSUIPC_Get(ref tEngNumber, ref S16);
			int en = S16;

			// OFF-> ON
			fs.FSUIPC_Get(ref tEngStart1, ref S16);
			int i1 = S16;
			// Engine 1 maps to 1 and engine 2 to 2, so craft.engine is 1, 2 or 3 for both. alarm
			// fires only when the value moves between zero and non-zero.
			if (i1 > 0) i1 = 1;
			fs.FSUIPC_Get(ref tEngStart2, ref S16);
			int i2 = S16;
			if (i2 > 0) i2 = 2;

			if (i1 > 0 || ((en > 1 && i2 > 0)) || tb)
			{
				if (craft.engine == 0) alarm = true;
				if (tb) craft.engine = 1;
				else craft.engine = i1 + i2;
			}
			else
			{
				if (craft.engine > 0) alarm = true;
				craft.engine = 0;
			}

			fs.FSUIPC_Get(ref tEngType, ref U8);
			// Engine types other than 0, 1 and 5 collapse to '9'.
			if (U8 == 0) craft.engType = '0';
			else if (U8 == 1) craft.engType = '1';
			else if (U8 == 5) craft.engType = '5';
			else craft.engType = '9';

			fs.FSUIPC_Get(ref tEngLever1, 8, ref FLT64);
			d = BitConverter.ToDouble(FLT64, 0);
			// A negative lever marks reverse. b is the lever as a percentage, e.g. 0.75 gives 75,
			// and it is used as power for engine types other than '0' and '1'.
			craft.reverse = d < 0;
			b = (int)(d * 100);

			if (craft.engType == '0')
			{
				fs.FSUIPC_Get(ref tMix1, 8, ref FLT64);
				d = BitConverter.ToDouble(FLT64, 0);
				craft.Mixture = (int)(d * 100);
				fs.FSUIPC_Get(ref tProp1, 8, ref FLT64);
				d = BitConverter.ToDouble(FLT64, 0);
				craft.Power = (int)(d * 100);
			}
			else
			{
				craft.Mixture = 0;
				if (craft.engType == '1')
				{
					fs.FSUIPC_Get(ref tN1Eng1, 8, ref FLT64);
					d = BitConverter.ToDouble(FLT64, 0);
					craft.Power = (int)d;
				}
				else
				{
					craft.Power = b;
				}
			}
			// Power is clamped to 0..100 whatever its source.
			if (craft.Power < 0) craft.Power = 0;
			else if (craft.Power > 100) craft.Power = 100;

			// slip/skid
			fs.FSUIPC_Get(ref tSlip, ref U8);
			// The byte is reinterpreted as signed, so 200 becomes -56; the slip alarm applies only
			// in the air when the magnitude exceeds 70.
			int slip = (sbyte)U8;
			if (!craft.ground && Math.Abs(slip) > 70)
			{
				alarmSlip.Start();
				if (alarmSlip.alarm)
				{
					if (!craft.slip) alarm = true;
					craft.slip = true;
				}
			}
			else
			{
				craft.slip = false;
				alarmSlip.clear();
			}

			// pitot/icing system
			fs.FSUIPC_Get(ref tPitot, ref S16);
			craft.pitot = S16 > 0;

			// Autopilot
			fs.FSUIPC_Get(ref apMaster, ref S32);
			// Any positive value counts as engaged.
			craft.apMaster = (S32 > 0);
			fs.FSUIPC_Get(ref apHeadHold, ref S32);
			craft.apHeadHold = (S32 > 0);
			fs.FSUIPC_Get(ref apAltHold, ref S32);
			craft.apAltHold = (S32 > 0);
			fs.FSUIPC_Get(ref apAppHold, ref S32);
			craft.apAppHold = (S32 > 0);

			return true;
		}
		/// <summary>
		/// The message gets the Common.vaAgent prefix and is cut to 125 characters before a
		/// terminating zero, so it fits the 128-byte buffer. Each char is cast to byte, so only its
		/// low 8 bits are sent. The text, the display time t and Process each run only if the step
		/// before succeeded, and the beep sounds only if all three do.
		/// </summary>
		public void ShowMsg(string msg, int t, bool sound, int type = 0)
		{
			Int32 Res, val;
			Res = 0; val = 0;
			bool ok = false;

			int len = 125;
			msg = Common.vaAgent + ": " + msg;

			if (IsOpen)
			{
				if (msg.Length > len)
				{
					msg = msg.Substring(0, len);
				}
				msg += "\0";
				byte[] msgB = new byte[128];
				for (int i = 0; i < msg.Length; i++)
				{
					msgB[i] = (byte)msg[i];
				}
				// 128 byte message
				Res = 0;
				ok = fs.FSUIPC_Write(0x3380, 128, ref msgB, ref val, ref Res);

				// message display time
				if (ok) ok = fs.FSUIPC_Write(0x32FA, t, ref val, ref Res);

				// set AND process
				if (ok) ok = fs.FSUIPC_Process(ref Res);
			}

			if (ok)
			{
				if (sound) { Common.Beep(type); }
			}
		}
		public bool Process(ref Craft craft, bool payOk, int fail)
		{
			// The IAS used here comes from the previous Get, since craft has not been refreshed
			// yet in this frame.
			if (fail > 0 && craft.IndicatedAirspeed > 40) Write(fail);

			IsOpen = Read(payOk);
			// Each stage runs only if the previous one succeeded; on failure craft keeps last
			// frame's values.
			if (IsOpen) { IsOpen = fs.FSUIPC_Process(ref Res); msg = Error(Res); }
			if (IsOpen) { IsOpen = Get(ref craft, payOk); }
			return IsOpen;
		}
		public void Close()
		{
			fs.FSUIPC_Close();
		}

		/// <summary>
		/// Codes 0 to 16 map to text, and any other value, including a negative one, becomes its
		/// number.
		/// </summary>
		private String Error(long err)
		{
			String msg = String.Empty;

			if (err <= 16 && err >= 0)
			{
				switch ((int)err)
				{
					case  0: msg = "Ok"; break;
					case  1: msg = "Attempt to Open already opened FSUIPC"; break;
					case  2: msg = "Cannot link to FSUIPC or WideClient"; break; 
					case  3: msg = "Failed to Register common message with Windows"; break;
					case  4: msg = "Failed to create Atom for mapping filename"; break;
					case  5: msg = "Failed to create a file mapping object"; break; 
					case  6: msg = "Failed to open a view to the file map"; break;
					case  7: msg = "Incorrect version of FSUIPC (or no FSUIPC)"; break;
					case  8: msg = "Wrong version of FS"; break;
					case  9: msg = "Call cannot execute (link not Open)"; break;
					case 10: msg = "Call cannot execute (no requests accumulated)"; break;
					case 11: msg = "IPC timed out all retries"; break; 
					case 12: msg = "IPC sendmessage failed all retries"; break;
					case 13: msg = "IPC request contains bad data"; break;
					case 14: msg = "Wrong configuration of WideClient and FSUIPC"; break;
					case 15: msg = "Wrong size of data"; break;
					case 16: msg = "Buffer overflow"; break; 
					default: msg = err.ToString(); break;
				}
			}
			else
			{
				msg = err.ToString();
			}
			return msg;
		}

	}
}
