/*
 * Checks that the assembly embeds the compiled pages for the application and its two windows, and
 * that the generated string resources hold the main window titles.
 */
using System.Collections;
using System.Linq;
using System.Resources;
using Xunit;

namespace ZenriNex.DynamicObjectsEditorPro.Tests
{
    public class StartTests
    {
        [Fact]
        public void AssemblyCarriesThePagesAndTheStringsTheWindowsLoad()
        {
            var assembly = typeof(DynamicObject).Assembly;
            // This manifest resource holds the compiled pages, listed under lowercase .baml names.
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("DynamicObjectsEditorPro.g.resources")))
            {
                // Only the entry keys, which are the page names, are collected; the values are
                // ignored.
                var pages = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();
                Assert.Contains("app.baml", pages);
                Assert.Contains("mainwindow.baml", pages);
                Assert.Contains("aboutwindow.baml", pages);
            }

            Assert.Equal("Dynamic Objects Editor Pro", Properties.Resources.MainWindowTitle);
            Assert.Contains("%filepath%", Properties.Resources.MainWindowTitleOpenedFile);
        }
    }
}
