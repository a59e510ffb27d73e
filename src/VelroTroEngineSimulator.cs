/*
 * Produces simulated live-data packets, creating one packet in the constructor; each
 * SimulateEngine call mutates and returns that same instance. Slot 3 of sensor_values drifts up or
 * down at random, and engineSpeed follows it around the 700 threshold.
 */
using UnityEngine;

public class VelroTroEngineSimulator_001 {

	public USARTLiveDataPacket_001 packet;
	private bool simEngineAccel = false;
	private bool simMAPIncreasing = false;
	private byte clnt = 0;

	public VelroTroEngineSimulator_001 () {
		packet = new USARTLiveDataPacket_001 ();
		packet.analogue_values = new byte[8];
		packet.sensor_values = new ushort[8];
		packet.sensor_values [3] = 1000;
	}

	public USARTLiveDataPacket_001 SimulateEngine() {

		// Randomly toggle the direction of the MAP
		if (Random.Range (0, 7000) > 6950) {
			simMAPIncreasing = !simMAPIncreasing;
		}

		// Randomly reset the MAP to its maximum
		if (Random.Range (0, 10000) > 9950) {
			packet.sensor_values [3] = 1000;
			simMAPIncreasing = true;
		}

		// Increase or decrease the MAP
		if (simMAPIncreasing) {
			if (packet.sensor_values [3] < 950) {
				// The integer Random.Range excludes its upper bound, so steps are 0 to 19 and the
				// value can reach up to 969.
				packet.sensor_values [3] += (ushort)Random.Range (0, 20);
			}
		} else {
			if (packet.sensor_values [3] > 350) {
				// Subtracting from a value above 350 leaves at least 332, so the ushort never
				// wraps.
				packet.sensor_values [3] -= (ushort)Random.Range (0, 20);
			}
		}

		if (packet.sensor_values [3] > 700 && packet.engineSpeed < 6950) {
			packet.engineSpeed += (ushort)Random.Range(0, 50);
		} else if (packet.sensor_values [3] < 700 && packet.engineSpeed > 900) {
			packet.engineSpeed -= (ushort)Random.Range(0, 50);
		}

		// Over Rev Prevention
		if (packet.engineSpeed >= 6950) {
			// Dropping slot 3 below 700 makes later calls lower engineSpeed.
			packet.sensor_values[3] = 350;
		}

		packet.sensor_values [0] = (ushort)Random.Range(120, 150);
		packet.sensor_values [5] = (ushort)Random.Range(1200, 1500);
		packet.sensor_values [4] = (ushort)Random.Range(80,  85);
		packet.sensor_values [1] = (ushort)Random.Range(30,  35);

		packet.errorFlags = 32423;

		for (int k = 0; k < 8; k++) {
			// The byte counter wraps past 255 and advances by 8 each call.
			packet.analogue_values[k]=clnt++;
		}

		return packet;
	}

}
