using System;
using System.Reflection;
using CommsModel;
using CommsModel.Tests;
using UniversalModel;
using Xunit;

namespace EVRONO.Tests
{
	/// <summary>
	/// The warnings screen's reset through ErrorsAndWarningsModel, on stand-in units. Its members are internal to EVRONO,
	/// so they are reached by reflection (a direct call makes Mono abort on EVRONO's ThemeInfo attribute).
	/// </summary>
	public class ErrorsAndWarningsTests
	{
		private const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		[Fact]
		public void AResetThatASilentUnitMissesIsReportedFailed()
		{
			using (var link = new UnitLink(1, 2))
			{
				CommsObjectState[] units = { link[1], link[2] };
				Assert.Equal(CommsTaskResult.PASS, link.Execute(units, new GetBuildVersionCommsTask(), new GetWorldInfoCommsTask()).Result);
				PeopleCounterAlgorithmLayer layer = link.Run(() =>
				{
					var group = new VirtualBlackfinGroupModel();
					Array.ForEach(units, group.AddVirtualBlackfin);
					return new PeopleCounterAlgorithmLayer(group, link.Comms);
				});
				Type type = typeof(ErrorsAndWarningsModel);
				object model = link.Run(() => type.GetMethod("GetInstance", Internal).Invoke(null, null));
				link.Unit(2).Silent = true;

				// The layer is set and the reset started in one step, so no poll runs before it.
				bool reset = link.Wait<bool>(done =>
				{
					type.GetProperty("Model", Internal).SetValue(model, layer);
					type.GetMethod("ResetErrorsAndWarnings", Internal).Invoke(model, new object[] { done });
				});

				link.Run(() => type.GetProperty("Model", Internal).SetValue(model, null));
				Assert.False(reset);
			}
		}
	}
}
