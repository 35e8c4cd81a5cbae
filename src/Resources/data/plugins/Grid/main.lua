-- A sample plugin: a slider sets the square size, a button draws a 3 x 3 grid of squares.
plugin = {
  name = "Grid",
  author = "Evbevel",
  description = "Draws a grid of squares of the size the slider sets.",
}

local size = 20

function plugin.setupUI()
  addRow()
  addLabel("Square size", 0, 0, 1)
  addSlider(5, 50, 5, function(v) size = v end, 0, 1, 1)
  addRow()
  addButton("Draw grid", function()
    for i = 0, 2 do
      for j = 0, 2 do
        rect(i * size * 1.5, j * size * 1.5, size, size)
      end
    end
    print("Drew 9 squares of size " .. size)
  end, 1, 0, 2)
end
