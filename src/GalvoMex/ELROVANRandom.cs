/*
 * Keeps one shared Random, seeded from a new Guid's hash in the static constructor, and uses it to
 * pick a random list element, returning the supplied default when the list is null or empty.
 */
using System;
using System.Collections.Generic;

namespace GalvoMex; 

public static class ELROVANRandom {
	private static Random r;

	static ELROVANRandom() {
		r = ELROVANRandom.Create();
	}

	public static Random Instance {
		get {
			return r;
		}
	}

	public static Random Create() {
		return new Random(Guid.NewGuid().GetHashCode());
	}

	public static T? GetRandomMember<T>(this List<T> list, T? defaultValue = default) {
		Int32 randomIndex = default;
		T? randomMember = defaultValue;
		try {
			if (list != null) {
				if (list.Count > 0) {
					// The upper bound is exclusive, so a list of 3 yields index 0, 1 or 2.
					randomIndex = r.Next(0, list.Count);
					randomMember = list[randomIndex];
				}
			}
		} catch {

		}
		return randomMember;
	}
}
