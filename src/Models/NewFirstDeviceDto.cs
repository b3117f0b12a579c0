/*
 * Carries the device identity sent when enabling an agent. NmapPath defaults to empty.
 */
using System;

namespace Correct_Agent.Models;
public record NewFirstDeviceDto
{
    public required string Id { get; set; }
    public required Guid OrganizationId { get; set; }
    public string NmapPath { get; set; } = "";
}
